/*
 * Runs SMSSender.sendSMS against rows queued in the sms table and a TestGateway listener, checking
 * the gateway's recorded queries and each row's state, read as IsSend then 1 or 0 for a set
 * dtSent.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class SMSSenderTests
{
    [Fact]
    public void SendsPendingRowsWithTenDigitsAndMarksTheOthers()
    {
        Util.exeQuery("delete from sms");
        using (TestGateway gateway = new TestGateway())
        {
            // The &, ~ and % must reach the gateway unchanged through query-string encoding and
            // decoding.
            string first = TestGateway.Queue("9876543210", "Report ready & paid ~ 100%", "T1");
            string second = TestGateway.Queue("9123456780", "Sample collected", "T2");
            string shortNumber = TestGateway.Queue("12345", "Wrong number");
            string old = TestGateway.Queue("9000000001", "Too old", hoursAgo: 24);
            string sent = TestGateway.Queue("9000000002", "Already sent", isSend: 1);

            new SMSSender().sendSMS();

            Assert.Equal(new[] { "9876543210 T1 Report ready & paid ~ 100%", "9123456780 T2 Sample collected" },
                gateway.Requests.Select(q => q["mobile"] + " " + q["template"] + " " + q["text"]));
            Assert.Equal("1 1", TestGateway.State(first));
            Assert.Equal("1 1", TestGateway.State(second));
            // A five-digit number is not sent but is still closed off: IsSend -1, dtSent set.
            Assert.Equal("-1 1", TestGateway.State(shortNumber));
            // Rows entered 24 hours ago, or already marked sent, are left as they were.
            Assert.Equal("0 0", TestGateway.State(old));
            Assert.Equal("1 0", TestGateway.State(sent));
        }
    }

    [Fact]
    public void LeavesTheRowUnsentWhenTheGatewayFailsAndSendsItOnTheNextRun()
    {
        Util.exeQuery("delete from sms");
        string id = TestGateway.Queue("9876543210", "Report ready");

        new SMSSender().sendSMS(); // no gateway listens

        // A failed request leaves the row at 0 0, so the next run sends it once.
        Assert.Equal("0 0", TestGateway.State(id));
        using (TestGateway gateway = new TestGateway())
        {
            new SMSSender().sendSMS();

            Assert.Single(gateway.Requests);
            Assert.Equal("1 1", TestGateway.State(id));
        }
    }

    [Fact]
    public void DeleteLogRemovesDayLogsOlderThanSevenDays()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory + "/DataLog";
        Directory.CreateDirectory(folder);
        string oldLog = folder + "/Old_20200101.txt";
        string newLog = folder + "/New_20200101.txt";
        File.WriteAllText(oldLog, "old");
        // Both names carry the same date and only the write time differs, so the write time
        // decides deletion.
        File.SetLastWriteTimeUtc(oldLog, DateTime.UtcNow.AddDays(-8));
        File.WriteAllText(newLog, "new");

        Util.DeleteLog();

        Assert.False(File.Exists(oldLog));
        Assert.True(File.Exists(newLog));
    }
}
