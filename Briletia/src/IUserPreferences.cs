/*
 * Declares typed get and set pairs for int, long, bool and string values stored under string keys.
 */
namespace Briletia
{
	public interface IUserPreferences
	{
		void SetInt(string key, int value);

		int GetInt(string key);

		void SetLong(string key, long value);

		long GetLong(string key);

		void SetBool(string key, bool value);

		bool GetBool(string key);

		void SetString(string key, string value);

		string GetString(string key);
	}
}
