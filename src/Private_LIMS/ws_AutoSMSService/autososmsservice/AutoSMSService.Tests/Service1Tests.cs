/*
 * Drives Service1 through its protected OnStart and OnStop against a TestGateway and the sms
 * table, checking that start sends at once, the timer sends later rows, stop ends sending, and the
 * status log records both events; a second test runs the project's installer and checks the
 * service it sets up.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using ws_AutoSMSService;
using Xunit;

public class Service1Tests
{
    // As mono-service does: ServiceBase's protected OnStart and OnStop, called by reflection.
    static void Call(ServiceBase service, string method, params object[] args)
    {
        // Invoke wraps any exception thrown by the service in a TargetInvocationException.
        typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
    }

    [Fact]
    public void StartSendsAtOnceTimerSendsLaterAndStopEndsSending()
    {
        // SyncInterval is used as milliseconds below, since SpinUntil and Sleep take it as such.
        int interval = Util.GetInt(Util.getApp("SyncInterval"));
        Util.exeQuery("delete from sms");
        using (TestGateway gateway = new TestGateway())
        {
            ServiceBase service = new Service1();
            string folder = AppDomain.CurrentDomain.BaseDirectory + "/DataLog";
            // Old status logs are removed so the start and stop checks see only this run.
            foreach (string log in Directory.GetFiles(folder, "Status_*.txt"))
                File.Delete(log);
            string before = TestGateway.Queue("9876543210", "Queued before start");

            Call(service, "OnStart", new object[] { new string[0] });
            // A deadline of interval - 500 ms, for example 4500 for 5000, falls before the first
            // tick, so this row must go out from OnStart itself.
            Assert.True(SpinWait.SpinUntil(() => TestGateway.State(before) == "1 1", interval - 500));
            string after = TestGateway.Queue("9123456780", "Queued after start");
            Assert.True(SpinWait.SpinUntil(() => TestGateway.State(after) == "1 1", interval * 2));

            Call(service, "OnStop");
            // One interval's wait lets any tick under way finish before the next row is queued.
            Thread.Sleep(interval);
            string stopped = TestGateway.Queue("9000000001", "Queued after stop");
            Thread.Sleep(interval * 2);

            Assert.Equal("0 0", TestGateway.State(stopped));
            Assert.Equal(2, gateway.Requests.Count);
            string status = string.Concat(Directory.GetFiles(folder, "Status_*.txt").Select(File.ReadAllText));
            // These strings must match the service's log text exactly.
            Assert.Contains("Application Statred on", status);
            Assert.Contains("Application Stoped on", status);
        }
    }

    [Fact]
    public void InstallerInstallsAutomaticLocalServiceNamedAll()
    {
        Type type = typeof(Service1).Assembly.GetTypes().Single(t =>
            t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
        Installer installer = (Installer)Activator.CreateInstance(type);
        installer.Context = new InstallContext();
        IDictionary state = new Hashtable();

        installer.Install(state);
        installer.Commit(state);

        ServiceInstaller serviceInstaller = installer.Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("ws_AutoSMSService_all", serviceInstaller.ServiceName);
        Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
        Assert.Equal(ServiceAccount.LocalService, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
    }
}
