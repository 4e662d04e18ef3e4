using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The SMS gateway of the tests: listens where the URL setting points and keeps the query of each request.
public class TestGateway : IDisposable
{
    HttpListener listener = new HttpListener();
    public List<NameValueCollection> Requests = new List<NameValueCollection>();

    public TestGateway()
    {
        listener.Prefixes.Add(new Uri(Util.getApp("URL")).GetLeftPart(UriPartial.Authority) + "/");
        listener.Start();
        // As a background thread it cannot keep the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // Requests is filled on the listener thread while the tests read it.
                lock (Requests) Requests.Add(context.Request.QueryString);
                // Closing the response with no body answers 200 with an empty body.
                context.Response.Close();
            }
        }
        catch (Exception) { } // the listener was closed
    }

    public void Dispose()
    {
        listener.Close();
    }

    // Queues an SMS and returns its SMS_ID.
    public static string Queue(string mobile, string text, string template = "T1", int isSend = 0, int hoursAgo = 0)
    {
        return Util.exeScalar("insert into sms(MOBILE_NO,SMS_TEXT,TemplateID,IsSend,EntDate) values('" + mobile + "','" + text + "','" + template +
            "'," + isSend + ",now() - interval " + hoursAgo + " hour); select last_insert_id();");
    }

    // IsSend, then 1 when dtSent is set, else 0.
    public static string State(string id)
    {
        // In MySQL "is not null" gives 1 or 0, so a row looks like "-1 1".
        return Util.exeScalar("select concat(IsSend,' ',dtSent is not null) from sms where SMS_ID=" + id);
    }
}
