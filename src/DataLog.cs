using System;
using System.IO;

public class DataLog
{
	public string strPrefix { get; set; }

	public void WriteLog(string LogData)
	{
		try
		{
			// The path and file name are joined with no separator, so logPath must end with one.
			string LogPath = Util.getApp("logPath");
			string LogFileID;

			if (!Directory.Exists(LogPath))
				Directory.CreateDirectory(LogPath);

			// Prefix "Success" gives "Success   dd-MM-yyyy.txt", and an empty prefix gives only
			// the date, so each prefix gets one file per day.
			LogFileID = (string.IsNullOrEmpty(strPrefix) ? "" : strPrefix + "   ") + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
			
			if (File.Exists(LogPath + LogFileID))
			{
				using (StreamWriter oSW = new StreamWriter(LogPath + LogFileID, true))
				{
					if (LogData != "")
					{
						oSW.WriteLine(LogData);
					}
					oSW.Flush();
					oSW.Close();
					oSW.Dispose();
				}
			}
			else
			{
				StreamWriter LogStreamWriter = File.CreateText(LogPath + LogFileID);

				// Empty LogData still creates the day's file but writes nothing.
				if (LogData == "")
				{
					LogStreamWriter.Close();
					LogStreamWriter.Dispose();
				}
				else
				{
					LogStreamWriter.WriteLine(LogData);
					LogStreamWriter.Flush();
					LogStreamWriter.Close();
					LogStreamWriter.Dispose();
				}
			}
		}
		catch (Exception ex)
		{
			// A failed write of the Error log is not logged again, or this would recurse without end.
			if (strPrefix != "Error")
			{
				strPrefix = "Error";
				GeneralLog(ex.GetBaseException().ToString());
			}
		}
	}

	public void GeneralLog(string strLog)
	{
		WriteLog(strLog);
		strPrefix = "";
	}
}
