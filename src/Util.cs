using System.Configuration;

public class Util
{
	public static string getApp(string key)
	{
		// Null when the key is missing.
		return ConfigurationManager.AppSettings[key];
	}

	public static int GetInt(string value)
	{
		int result;
		// Null, empty or unparsable input leaves result at 0.
		int.TryParse(value, out result);
		return result;
	}
}
