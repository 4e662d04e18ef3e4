/*
 * Windows service shell around SMSSender: OnStart calls load to begin timed sending and then logs
 * a status line, and OnStop logs and stops the timer.
 */
using System;
using System.ServiceProcess;
namespace ws_AutoSMSService
{
    public partial class Service1 : ServiceBase
    {
        SMSSender ss = new SMSSender();
        DataLog dl = new DataLog();
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // If load throws, the exception is only logged, so the service still reports
                // started with no timer running.
                ss.load();
                dl.strPrefix = "Status";
                dl.GeneralLog("Application Statred on " + DateTime.Now);
            }
            catch (Exception ex)
            {
                dl.strPrefix = "Error";
                dl.GeneralLog(ex.GetBaseException().ToString());
            }
        }

        protected override void OnStop()
        {
            dl.strPrefix = "Status";
            dl.GeneralLog("Application Stoped on" + DateTime.Now);
            ss.stop_App();
        }
    }
}
