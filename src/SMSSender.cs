using System;
using System.Data;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using System.ComponentModel;
using MySql.Data.MySqlClient;

public class SMSSender
{
	DBmanager db = new DBmanager();
	DataLog dl = new DataLog();
	BackgroundWorker bwWork = new BackgroundWorker();
	Timer timer1 = new Timer();
	public void load()
	{
		// The interval is in milliseconds and must be above zero, or setting it throws.
		timer1.Interval = Util.GetInt(Util.getApp("SyncInterval"));
		timer1.Elapsed += new ElapsedEventHandler(time_Elapsed);
		timer1.Enabled = true;
		timer1.Start();
		bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
		// One pass runs straight away instead of waiting for the first tick.
		bwWork.RunWorkerAsync();
	}


	public bool checkInternetConnection()
	{
		try
		{

			string host = "google.com";
			Ping ping = new Ping();

			// The timeout is 1000 ms, so a slower reply counts as no connection.
			PingReply reply = ping.Send(host, 1000);

			return reply.Status == IPStatus.Success;
		}
		catch (Exception ex)
		{
			DataLog llog = new DataLog();

			llog.strPrefix = "Internet";
			llog.GeneralLog(DateTime.Now + "  " + ex.GetBaseException().ToString());

			return false;
		}
	}

	private void bwWork_DoWork(object sender, DoWorkEventArgs e)
	{
		try
		{
			insertTinySMS();
		}
		catch (Exception ex)
		{
			dl.strPrefix = "Error_Main";
			dl.GeneralLog(ex.ToString());
		}
	}

	private void time_Elapsed(object sender, ElapsedEventArgs e)
	{
		// RunWorkerAsync throws while the worker is busy, so ticks during a pass are skipped, not
		// queued.
		if (!bwWork.IsBusy)
		{
			bwWork.RunWorkerAsync();
		}
	}
	public void stop_App()
	{
		timer1.Stop();
	}
	public String insertTinySMS()
	{
		DataTable dtRecord = new DataTable();
		try
		{
			dtRecord = db.GetDataTable(" CALL insert_sms_tiny() ");
			if (dtRecord != null && dtRecord.Rows.Count > 0)
			{
				var ReportURL = Util.getApp("ReportURL");
				var tinyconverterURL = Util.getApp("TinyConverterURL");
				var SmsTemplate = Util.getApp("SMS_TEXT");
				StringBuilder cmdText = new StringBuilder();
				StringBuilder log = new StringBuilder();
				int valueCount = 0;
				cmdText.Append ( "INSERT INTO `sms`(`MOBILE_NO`,`SMS_TEXT`,`IsSend`,`UserID`,Templateid) VALUES");
				for (int i = 0; i < dtRecord.Rows.Count; i++)
				{
					// Both templates are re-read for each row because the previous row's copy no
					// longer holds the placeholders.
					ReportURL = Util.getApp("ReportURL");
					ReportURL = ReportURL.Replace("LAB_NO", dtRecord.Rows[i]["LedgerTransactionNO"].ToString());
						
					SmsTemplate = Util.getApp("SMS_TEXT");

					try
					{
						using WebClient vWebClient = new WebClient();
						// An empty body is posted to the converter with the report link appended,
						// and the response body becomes the short link.
						var vResponseBytes = vWebClient.UploadData(tinyconverterURL + ReportURL, new byte[0]);
						var vResponseString = Encoding.ASCII.GetString(vResponseBytes);

						SmsTemplate = SmsTemplate.Replace("PNAME", dtRecord.Rows[i]["pname"].ToString())
							.Replace("LAB_NO", dtRecord.Rows[i]["LedgerTransactionNO"].ToString())
							.Replace("TINY_URL", vResponseString);
						// valueCount counts only rows that succeeded, so every tuple after the
						// first appended one gets a leading comma.
						if (valueCount > 0)
							cmdText.Append(",");
						cmdText.Append("('" + MySqlHelper.EscapeString(dtRecord.Rows[i]["Mobileno"].ToString ()) + "','" + MySqlHelper.EscapeString(SmsTemplate) + "',0,'AUTO','TEMPLATE_ID')");
						valueCount++;
						
						log.Append("MobileNo:" + dtRecord.Rows[i]["Mobileno"].ToString() + " TinyURL:" + vResponseString + Environment.NewLine);
						
					}
					catch (Exception ex)
					{
						dl.strPrefix = "Error";
						dl.GeneralLog(ex.ToString() + " >>> " + System.DateTime.Now.ToString());

						dl.strPrefix = "Failure";
						dl.GeneralLog("LabNo:" + dtRecord.Rows[i]["LedgerTransactionNO"].ToString() + " MobileNo:" + dtRecord.Rows[i]["Mobileno"].ToString() + " >>> " + System.DateTime.Now.ToString());
						// Only this row is marked failed, and it is left out of the batch insert.
						db.ExecuteDML(" UPDATE `sms_tiny` SET `isActive`=0 , `ErrorMsg`='" + MySqlHelper.EscapeString(ex.ToString()) + "' WHERE  `isActive`='1' AND `LedgertransactionNo`='" + MySqlHelper.EscapeString(dtRecord.Rows[i]["LedgertransactionNo"].ToString()) + "'");

					}
				}
				// If every row failed, no INSERT runs, because a statement ending at VALUES is
				// invalid.
				if (valueCount > 0)
					db.ExecuteDML(cmdText.ToString() + ";");
				dl.strPrefix = "Success";
				dl.GeneralLog(log.ToString());
			}
			else
			{
				dl.strPrefix = "No Record(s) found";
				dl.GeneralLog("****NO DATA FOUND****");
			}
			// "1" means the pass finished, and null means it failed.
			return "1";
		}
		catch (Exception ex)
		{
			dl.strPrefix = "Error";
			dl.GeneralLog(ex.ToString());
			// The whole batch is marked failed here, but rows already marked in the loop keep
			// their own message because isActive is no longer 1.
			if (dtRecord != null && dtRecord.Rows.Count > 0)
			{
				for (int i = 0; i < dtRecord.Rows.Count; i++)
				{
					dl.strPrefix = "Failure";
					dl.GeneralLog("LabNo:" + dtRecord.Rows[i]["LedgerTransactionNO"].ToString() + " MobileNo:" + dtRecord.Rows[i]["Mobileno"].ToString());
					db.ExecuteDML(" UPDATE `sms_tiny` SET `isActive`=0 , `ErrorMsg`='" + MySqlHelper.EscapeString(ex.GetBaseException().ToString()) + "' WHERE  `isActive`='1' AND `LedgertransactionNo`='" + MySqlHelper.EscapeString(dtRecord.Rows[i]["LedgerTransactionNO"].ToString()) + "'");

				}
			}

			return null;
		}
	}
}
