/*
 * Polls the sms table and sends each pending message as an HTTP GET built from the URL template in
 * configuration. load starts a timer and one immediate run on a BackgroundWorker, and each tick
 * starts another run only if the worker is idle. A run deletes old log files, reads the unsent
 * rows, then sends or rejects each row. It then marks sent rows IsSend=1 and failed rows IsSend=-1
 * in two batched updates. The timer, the worker and the dl logger are shared by every run.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Timers;
using System.Net.NetworkInformation;

public class SMSSender
{
    /// <summary>
    /// Shared logger whose strPrefix is changed in place by SendSMSNEW and the update methods, so
    /// its prefix carries over from one log call to the next.
    /// </summary>
    DataLog dl = new DataLog();
    BackgroundWorker bwWork = new BackgroundWorker();
    System.Timers.Timer timer1 = new System.Timers.Timer();
    public void load()
    {
        // SyncInterval is read as milliseconds. A missing or empty setting becomes 0, which Timer
        // rejects with an exception, so load throws before the worker starts.
        timer1.Interval = Util.GetInt(Util.getApp("SyncInterval"));
        timer1.Elapsed += new ElapsedEventHandler(time_Elapsed);
        timer1.Enabled = true;
        timer1.Start();
        bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
        // Gives a first run straight away instead of waiting one full interval.
        bwWork.RunWorkerAsync();
    }
    /// <summary>
    /// Pings google.com with a 10 ms timeout. Any ping exception is logged under the Internet
    /// prefix and reported as false.
    /// </summary>
    public bool checkInternetConnection()
    {
        try
        {
            string host = "google.com";          
            Ping p = new Ping();
            PingReply reply = p.Send(host, 10);
            return (reply.Status == IPStatus.Success);

        }
        catch (Exception ex)
        {
            DataLog objDataLog = new DataLog();
            objDataLog.strPrefix = "Internet";
            objDataLog.GeneralLog(DateTime.Now + "  " + ex.GetBaseException().ToString());
            return false;

        }
        
    }
    private void bwWork_DoWork(object sender, DoWorkEventArgs e)
    {
        // An exception from DeleteLog ends this run before sendSMS; BackgroundWorker captures it,
        // so the next tick can still try again.
        Util.DeleteLog();
        sendSMS();
    }

    private void time_Elapsed(object sender, ElapsedEventArgs e)
    {
        // RunWorkerAsync throws while a run is still busy, so a tick that lands during a long run
        // is simply skipped.
        if (!bwWork.IsBusy) // Run If Status is Not Busy
        {
            bwWork.RunWorkerAsync();
        }
    }
    public void stop_App()
    {
        // Only the timer stops; a run already on the worker finishes by itself.
        timer1.Stop();
    }
    public DataTable getSMSList()
    {
        // HOUR of the time difference counts whole hours, so rows up to just under six hours old
        // are picked and older unsent rows are never retried.
        string strqry = @"select SMS_ID,MOBILE_NO,SMS_TEXT,TemplateID from sms where IsSend=0 " +
            "  and hour(timediff(now(),EntDate))<=5 ";
        return Util.getDT(strqry);
    }
    private string quoteID(object value)
    {
        // Escapes the text and wraps it in single quotes for SQL. For example, SMS_ID 42 becomes
        // '42'.
        return "'" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Util.GetString(value)) + "'";
    }
    public void sendSMS()
    {
        try
        {
            DataTable dt = getSMSList();
            string strReceivedID_SMS = string.Empty;
            string strErrorID_SMS = string.Empty;
            DataLog dlREC = new DataLog();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        // The template is read fresh for each row, so every row starts from
                        // unreplaced placeholders.
                        string spath = Util.getApp("URL");
                        // Requires exactly ten characters. Any other value, including an empty
                        // one, is marked IsSend=-1 at once and never sent.
                        if (Util.GetString(dr["MOBILE_NO"]).Length == 10)
                        {
                            spath = spath.Replace("MOBILENO", Util.GetString(dr["MOBILE_NO"]));
                            // Only the message text is URL-encoded; the number and the template id
                            // are inserted as they are.
                            spath = spath.Replace("SMSTEXT", WebUtility.UrlEncode(Util.GetString(dr["SMS_TEXT"])));
                            spath = spath.Replace("TEMPLATEID", Util.GetString(dr["TemplateID"]));
                            // A "~" in the template stands for "&" and is turned into "&" only
                            // after all substitutions.
                            spath = spath.Replace("~", "&");
                            // Any response other than the literal "-1" counts as delivered; the
                            // body is not checked further.
                            if (SendSMSNEW(spath) == "-1")
                            {
                                continue; // Not sent: IsSend stays 0 and the next run tries again
                            }
                            dlREC.strPrefix = "Success";
                            dlREC.GeneralLog("SMSID-" + Util.GetString(dr["SMS_ID"]) + " Mobile No : " + Util.GetString(dr["MOBILE_NO"]) + "  " + DateTime.Now.ToString());

                            // Builds a comma list for an IN clause. For example, ids 12 then 15
                            // give '12','15'.
                            strReceivedID_SMS = strReceivedID_SMS == string.Empty ? strReceivedID_SMS + quoteID(dr["SMS_ID"]) : strReceivedID_SMS + "," + quoteID(dr["SMS_ID"]);

                        }
                        else
                        {
                            string strQry = "update sms set dtSent=NOW(),IsSend=-1 where SMS_ID=" + quoteID(dr["SMS_ID"]) + " ";
                            Util.ExecuteDML(strQry);
                            dlREC.strPrefix = "Failure";
                            dlREC.GeneralLog("Wrong Mobile No : " + Util.GetString(dr["MOBILE_NO"]));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws is marked IsSend=-1 by UpdateSMSError, so it is not
                        // picked again.
                        strErrorID_SMS = strErrorID_SMS == string.Empty ? strErrorID_SMS + quoteID(dr["SMS_ID"]) : strErrorID_SMS + "," + quoteID(dr["SMS_ID"]);
                        dlREC.strPrefix = "Failure";
                        dlREC.GeneralLog(ex.Message + ",SMSID-" + Util.GetString(dr["SMS_ID"]));
                    }
                }
                if (strReceivedID_SMS != string.Empty)
                {
                    // One UPDATE per batch, issued only after every row has been tried.
                    UpdateSMSStatus(strReceivedID_SMS);
                }

                if (strErrorID_SMS != string.Empty)
                {
                    UpdateSMSError(strErrorID_SMS);
                }


            }
        }
        catch (Exception ex)
        {
            // Logs under whatever prefix dl last held.
            dl.GeneralLog(ex.Message);
        }
    }
    /// <summary>
    /// Changes process-wide ServicePointManager settings on every call. It allows 30 seconds for
    /// connecting and for reading, and returns the whole body. Any exception, including the
    /// WebException that GetResponse raises for an error status, is logged and turned into "-1".
    /// </summary>
    public string SendSMSNEW(string Path)
    {
        try
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string strResponse = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Path);
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    strResponse = sr.ReadToEnd();
                }
            }
            return strResponse;
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.ToString());
            return "-1";
        }
    }
    /// <summary>
    /// A failure is logged and not rethrown. The sent rows then keep IsSend=0, and a later run
    /// inside the time window sends them again.
    /// </summary>
    public void UpdateSMSStatus(string SMSID_List)
    {
        try
        {
            string strQry = "update sms set dtSent=NOW(),IsSend=1 where SMS_ID in (" + SMSID_List + ")";
            Util.ExecuteDML(strQry);
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.ToString());
            
        }
    }
    /// <summary>
    /// If this update fails, the rows keep IsSend=0 and can be retried by the next run.
    /// </summary>
    public void UpdateSMSError(string Error_List)
    {
        try
        {
            string strQry = "update sms set dtSent=NOW(),IsSend=-1 where SMS_ID in ("+ Error_List +")";
            Util.ExecuteDML(strQry);
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.ToString());
        }
    }
}
