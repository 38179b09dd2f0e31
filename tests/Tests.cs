using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests
{
	static string DayLog(string prefix)
	{
		// Prefixes carry DataLog's own trailing spaces, as in "Test   ".
		return Util.getApp("logPath") + prefix + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
	}

	// Empties both tables, then adds a waiting report for each (lab number, name, mobile) triple.
	static void Waiting(params string[] rows)
	{
		using (MySqlConnection con = new MySqlConnection(Util.getApp("ConnectionString")))
		{
			con.Open();
			// Both tables are cleared so counts from earlier tests never leak in, which is also
			// why parallel runs are disabled.
			new MySqlCommand("DELETE FROM sms; DELETE FROM sms_tiny;", con).ExecuteNonQuery();
			// Rows come in threes, so a length that is not a multiple of 3 throws.
			for (int i = 0; i < rows.Length; i += 3)
			{
				MySqlCommand cmd = new MySqlCommand("INSERT INTO sms_tiny (LedgerTransactionNO, pname, Mobileno) VALUES (@lab, @name, @mobile)", con);
				cmd.Parameters.AddWithValue("@lab", rows[i]);
				cmd.Parameters.AddWithValue("@name", rows[i + 1]);
				cmd.Parameters.AddWithValue("@mobile", rows[i + 2]);
				cmd.ExecuteNonQuery();
			}
		}
	}

	// Runs action with the setting key set to value, then puts the setting back.
	static void WithSetting(string key, string value, Action action)
	{
		string old = Util.getApp(key);
		ConfigurationManager.AppSettings.Set(key, value);
		try
		{
			action();
		}
		finally
		{
			// Runs even when action throws, so later tests see the original value.
			ConfigurationManager.AppSettings.Set(key, old);
		}
	}

	static DataTable Rows(string table)
	{
		return new DBmanager().GetDataTable("SELECT * FROM " + table);
	}

	static void AssertAllFailed()
	{
		Assert.Empty(Rows("sms").Rows);
		foreach (DataRow row in Rows("sms_tiny").Rows)
		{
			Assert.Equal(0, Convert.ToInt32(row["isActive"]));
			Assert.NotEmpty(row["ErrorMsg"].ToString());
		}
	}

	[Fact]
	public void DayLogFilesPerPrefix()
	{
		// Deleting the folder checks that logging creates it again.
		if (Directory.Exists(Util.getApp("logPath")))
			Directory.Delete(Util.getApp("logPath"), true);
		DataLog dl = new DataLog { strPrefix = "Test" };
		dl.WriteLog("one");
		dl.GeneralLog("two");
		Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(DayLog("Test   ")));
		dl.GeneralLog("");
		// An empty message still creates the day file.
		Assert.Equal("", File.ReadAllText(DayLog("")));
		dl.GeneralLog("three");
		Assert.Equal(new[] { "three" }, File.ReadAllLines(DayLog("")));
		// A path that cannot be a folder must not make logging throw.
		WithSetting("logPath", "/dev/null/", () => dl.GeneralLog("four"));
	}

	[Fact]
	public void PassWithNothingWaiting()
	{
		Waiting();
		Assert.Equal("1", new SMSSender().insertTinySMS());
		Assert.Empty(Rows("sms").Rows);
		// A pass with nothing waiting still returns "1".
		Assert.EndsWith("****NO DATA FOUND****" + Environment.NewLine, File.ReadAllText(DayLog("No Record(s) found   ")));
	}

	[Fact]
	public void FailedBatchMarksEveryRow()
	{
		Waiting("L1", "Ann", "111", "L2", "Bob", "222");
		// A null ReportURL fails the whole batch and returns null.
		WithSetting("ReportURL", null, () => Assert.Null(new SMSSender().insertTinySMS()));
		Assert.Equal(2, Rows("sms_tiny").Rows.Count);
		AssertAllFailed();
	}

	[Fact]
	public void RowWithoutShortLinkIsLeftOut()
	{
		Waiting("L1", "Ann", "111");
		// Nothing answers on port 1, so no short link comes back, yet the pass succeeds.
		WithSetting("TinyConverterURL", "http://127.0.0.1:1/?url=", () => Assert.Equal("1", new SMSSender().insertTinySMS()));
		AssertAllFailed();
	}

	[Fact]
	public void PassQueuesOneSmsPerReport()
	{
		// The apostrophe must survive into the stored text.
		string[] rows = { "L1", "O'Neil", "111", "L2", "Bob", "222" };
		Waiting(rows);
		Assert.Equal("1", new SMSSender().insertTinySMS());
		DataTable sms = new DBmanager().GetDataTable("SELECT * FROM sms ORDER BY id");
		Assert.Equal(2, sms.Rows.Count);
		// Redirects are off so the short link's 302 and Location can be checked.
		HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
		for (int i = 0; i < 2; i++)
		{
			DataRow row = sms.Rows[i];
			// What lies between the parts around TINY_URL is the short link.
			string[] around = Util.getApp("SMS_TEXT").Replace("PNAME", rows[3 * i + 1]).Replace("LAB_NO", rows[3 * i]).Split("TINY_URL");
			string text = row["SMS_TEXT"].ToString();
			Assert.StartsWith(around[0], text);
			Assert.EndsWith(around[1], text);
			HttpResponseMessage response = http.GetAsync(text.Substring(around[0].Length, text.Length - around[0].Length - around[1].Length)).Result;
			Assert.Equal(302, (int)response.StatusCode);
			Assert.Equal(Util.getApp("ReportURL").Replace("LAB_NO", rows[3 * i]), response.Headers.Location.ToString());
			Assert.Equal(rows[3 * i + 2], row["MOBILE_NO"]);
			Assert.Equal(0, Convert.ToInt32(row["IsSend"]));
			Assert.Equal("AUTO", row["UserID"]);
			Assert.Equal("TEMPLATE_ID", row["Templateid"]);
		}
		// Reports already queued are not picked up again.
		Assert.Equal("1", new SMSSender().insertTinySMS());
		Assert.Equal(2, Rows("sms").Rows.Count);
	}

	[Fact]
	public void ServiceRunsAPassOnLoad()
	{
		Waiting("L1", "Ann", "111");
		SMSSender sender = new SMSSender();
		sender.load();
		// Waits at most 100 × 100 ms = 10 s for the background pass.
		for (int i = 0; i < 100 && Rows("sms").Rows.Count == 0; i++)
			Thread.Sleep(100);
		sender.stop_App();
		Assert.Single(Rows("sms").Rows);
	}

	[Fact]
	public void NoInternetWithoutGoogle()
	{
		File.Delete(DayLog("Internet   "));
		Assert.False(new SMSSender().checkInternetConnection());
		Assert.NotEmpty(File.ReadAllText(DayLog("Internet   ")));
	}
}
