/*
 * Holds the app's fixed strings (messages, titles, preference keys, date formats) as constants.
 * Alongside them are mutable static fields that view models use to pass state between screens,
 * such as the signed-in response, the analytics title and the comment target IDs. The static
 * fields live for the whole process and are shared by every screen, so a value written by one
 * screen stays until another overwrites it.
 */
namespace Briletia
{
	public static class Constants
	{
		public const string USER_PREFS_FILE = "AndroidUserPreferences";

		public const string ERROR_STRING = "Something wrong happened, please try again.";

		/// <summary>
		/// Assigned by SideMenuViewModel once a login response with at least one user row is
		/// parsed; it stays null until then.
		/// </summary>
		public static LoginResponse LoginResponseObj;

		public const string ORG_RADIO_STR = "Organization Account(AD Authentication)";
		public const string GLOBAL_RADIO_STR = "Global ID Authentication";

		public const string FAILED_NEWTENSION = "Failed to create New Tension.";
		public const string FAILED_TENSION_UPDATE = "Failed to update Tension.";

		public const string FAILED_PPROPOSAL_UPDATE = "Failed to update Proposal.";

		public const string FAILED_NEW_SUGGESTION = "Failed to create Suggestion.";

		public const string FAILED_NEW_COMMENT = "Failed to create Comment.";

		public const string TENSION_DETAILS_STR = "TENSION DETAILS";
		public const string SMART_PROPOSALS_STR = "SMART PROPOSALS";

		public const string QUANTITY_ERROR = "Please enter Quantity in decimal format.";
		public const string VALUE_ERROR = "Please enter Value in decimal format.";

		/// <summary>
		/// Custom format: two-digit day, abbreviated month name and four-digit year, separated by
		/// spaces.
		/// </summary>
		public const string DATE_FORMAT = "dd MMM yyyy";

		/// <summary>
		/// Key of the saved login flag: SideMenuViewModel sets it, sign-out clears it and the app's
		/// start reads it.
		/// </summary>
		public const string USER_PREFS_USER_LOGGED_IN = "USERLOGGEDIN";

		public const string MY_TENSIONS = "My Tensions";
		public const string MY_PROPOSALS = "My Proposals";
		public const string TENSION_INBOX = "Tension Inbox";
		public const string PROPOSAL_INBOX = "Proposal Inbox";
		public const string NEW_TENSION = "New Tension";
		public const string ADD_PROPOSAL = "Add Smart Proposal";

		public const string FAILED_NEWPROPOSAL = "Failed to create Smart Proposal.";

		public const string HOME = "Tension-Proposal Management";
		public const string TENSION_DETAILS = "Tension Details";
		public const string SMART_PROPOSAL = "Smart Proposal";

		public const string SUGGESTIONS_ZONE = "Suggestions Zone";
		public const string COMMENTS_ZONE = "Comments Zone";

		public const string CREATE_SUGGESTION = "Post Suggestion";
		public const string CREATE_COMMENT = "Post Comment";

		/// <summary>
		/// These six titles are also the side menu item titles, and both navigation paths write
		/// them into ANALYTICS_TITLE.
		/// </summary>
		public const string TENSION_STATISTICS = "Tension Analytics";
		public const string TENSION_SEC_CIR = "Tension Secretary-Circle";
		public const string PROPOSAL_SEC_CIR = "Proposal Secretary-Circle";
		public const string TENSION_OWNER_WISE = "Tensions Owner Wise";
		public const string PROPOSAL_OWNER_WISE = "Proposal Resp Person";
		public const string PROPOSAL_STATISTICS = "Proposal Analytics";

		/// <summary>
		/// Written by the home screen and the side menu just before an analytics view model is
		/// shown; it is null until the first analytics tile or item is used.
		/// </summary>
		public static string ANALYTICS_TITLE;
		public static string From_Page;

		/// <summary>
		/// The comment target IDs start at 0, and the circle ID at the string "0", until a screen
		/// assigns them.
		/// </summary>
		public static int Comments_TensionID = 0;

		public static int Comments_ProposalID = 0;

		public static int Comments_ProposalStatusID = 0;

 		public static string Comments_CircleID = "0";

		public static string Key_suggestion = "Have any Suggestion (max 200 chars)?";

		public static string Key_comment = "Post your comment (max 200 chars)";

		public static readonly string DATE_TIME_FORMAT_IOS = "dd-MM-yyyy hh:mm:ss a";

		public static string RoleID = "";

		public static readonly string NO_NETWORK = "Please check your Network Connectivity.";
		public static readonly string No_Data_found = "No data found. Please try with other filter";
		public static readonly string LOGINERROR = "Invalid User Name/Password";
		public static string UserName = string.Empty;
		public static string Password = string.Empty;

		public static bool IsFromotherApp = false;

	}
}
