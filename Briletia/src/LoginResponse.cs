/*
 * Gives the shape the sign-in JSON is deserialized into. Table carries user rows, of which the
 * side menu reads only the first, and Table1 pairs submodule IDs with display text. Json.NET
 * matches property names to keys regardless of case, and keys missing from the JSON leave null or
 * 0.
 */
using System.Collections.Generic;
namespace Briletia
{
	public class UserTable
	{
		public int USER_ID { get; set; }
		public string USER_NAME { get; set; }
		public string FIRST_NAME { get; set; }
		public string LAST_NAME { get; set; }

		public string DEPARTMENT { get; set; }
		public string LOCATION_TEXT { get; set; }

		public int LOCATION { get; set; }

		public int CODE { get; set; }
		public int DEPT { get; set; }

		public string LEVEL { get; set; }

		public string Desig_value { get; set; }

		public int Designation { get; set; }

		public string Reporting_Authority { get; set; }

		public string GLOBALID { get; set; }

		public int AdvRoleId { get; set; }
		public string Email { get; set; }
		public int DeptNo { get; set; }
		public int PositionType { get; set; }

	}

	public class MainTable1
	{
		public int SUBMODULE_ID { get; set; }
		public string DISPLAY_TEXT { get; set; }

	}
	public class LoginResponse
	{
		public List<UserTable> Table { get; set; }
		public List<MainTable1> Table1 { get; set; }
	}
}
