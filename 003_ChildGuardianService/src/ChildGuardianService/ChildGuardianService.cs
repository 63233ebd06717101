/*
 * Runs as a Windows service that counts elapsed time against a usage limit held by a
 * DALDAZA.LimitCounter. OnStart creates the counter, then a System.Timers.Timer whose ticks add
 * the timer interval in seconds to the counter, then a named pipe server that gets the same
 * counter and answers requests on its own thread. Pausing the service stops the timer, while the
 * counter's ServiceIsPaused flag lets the timer keep ticking but makes ticks skip counting; a
 * power resume clears that flag. OnStop stops the timer, then the pipe thread, and finally saves
 * the counter's XML.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using Timer = System.Timers.Timer;

namespace ChildGuardianService
{
    public class ChildGuardianService : ServiceBase
    {
        /// <summary>
        /// Created in OnStart and passed by reference to the pipe server, so time added by the
        /// timer and answers sent over the pipe use one counter.
        /// </summary>
        private DALDAZA.LimitCounter limitCounter;
        private DALDAZA.NamedPipeServer namedPipeServer;
        /// <summary>
        /// Runs WaitForQuestions; OnStop waits for it for up to one second before aborting it.
        /// </summary>
        private Thread namedPipeServerThread;
        private Timer timeCounter;
        private IContainer components;

        public ChildGuardianService()
        {
            InitializeComponent();
            // Without this flag the service controller does not deliver OnPowerEvent, so a resume
            // would never clear ServiceIsPaused.
            CanHandlePowerEvent = true;
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Each of the three resume kinds turns counting back on; any other status falls
            // through to return true, which accepts the event.
            if ((powerStatus == PowerBroadcastStatus.ResumeCritical) || (powerStatus == PowerBroadcastStatus.ResumeSuspend) || (powerStatus == PowerBroadcastStatus.ResumeAutomatic))
            {
                DALDAZA.Debug.WriteInfo("+Otrzymany sygnał RESUME+");
                limitCounter.ServiceIsPaused = false;
                DALDAZA.Debug.WriteInfo("+++Stan zmieniony na START (" + limitCounter.ServiceIsPaused + ")");
                DALDAZA.AppLog.WriteEventEntry("Wznowiono naliczanie limitu wskutek kontynuacji działania OS", EventLogEntryType.Information, DALDAZA.AppLog.LogAction.ContinueLimitFromOsEvent);
            }

            return true;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                DALDAZA.Debug.WriteInfo("***000 On Start: " + DALDAZA.Constans.Version);
                DALDAZA.Debug.WriteInfo("***010");
                // The service name and event log go into DALDAZA statics before the counter is
                // built, so logging calls made from here on can use them.
                DALDAZA.Constans.ServiceName = this.ServiceName;
                DALDAZA.AppLog.eventLog = this.EventLog;

                DALDAZA.Debug.WriteInfo("***020");
                limitCounter = new DALDAZA.LimitCounter();
                DALDAZA.Debug.WriteInfo("***030");
                DALDAZA.Debug.RemoveIfBig();

                DALDAZA.Debug.WriteInfo("***100");
                // TimerInterval is taken as milliseconds, as System.Timers.Timer expects, and the
                // timer starts ticking before the pipe server exists.
                timeCounter = new Timer(DALDAZA.Constans.TimerInterval);
                timeCounter.Elapsed += timeCounter_Elapsed;
                timeCounter.Start();

                DALDAZA.Debug.WriteInfo("***200");
                namedPipeServer = new DALDAZA.NamedPipeServer();
                // Passing the counter by ref hands the pipe server this same instance.
                namedPipeServer.StartServerStream(ref limitCounter);
                namedPipeServerThread = new Thread(namedPipeServer.WaitForQuestions);
                namedPipeServerThread.Start();
                while (!namedPipeServerThread.IsAlive) ;
                DALDAZA.Debug.WriteInfo("***300");

                base.OnStart(args);
                DALDAZA.Debug.WriteInfo("***400");
                DALDAZA.AppLog.WriteEventEntry("Uruchomienie limitu na komputer (" + this.ServiceName + "). Konfiguracja: " + limitCounter.LimitsXMLFile.ConfigurationFileName + " Wersja " + DALDAZA.Constans.Version, EventLogEntryType.Information, DALDAZA.AppLog.LogAction.ServiceStart);
                limitCounter.LimitsXMLFile.WriteToLog(DALDAZA.AppLog.LogAction.LimitConfiguration);


                DALDAZA.Debug.WriteInfo("====================================================================");
                DALDAZA.Debug.WriteInfo("+Uruchomienie usługi powiodło się.");
                DALDAZA.Debug.WriteInfo("***500");
            }
            catch (Exception e)
            {
                // The failure is written to the event log and rethrown so the service controller
                // sees the start fail.
                DALDAZA.AppLog.WriteEventEntry("Uruchomienie limitu na komputer nie powiosło się: " + e.Message, EventLogEntryType.Error, DALDAZA.AppLog.LogAction.ServiceStart);
                DALDAZA.Debug.WriteInfo("====================================================================");
                DALDAZA.Debug.WriteInfo("+NIE MOZNA URUCHOMIC USŁUGI: (1) " + e.Message);
                throw;
            }
        }

        protected override void OnStop()
        {
            // The timer stops first so no tick adds time while the pipe server shuts down and the
            // counter is saved.
            timeCounter.Stop();
            namedPipeServer.StopServerStream();
            namedPipeServerThread.Join(1000);
            if (namedPipeServerThread.IsAlive)
            {
                namedPipeServerThread.Abort();
            }

            base.OnStop();
            // Saving comes after the timer and pipe thread have stopped, so the stored counter
            // includes the last tick.
            limitCounter.SaveXML();
            DALDAZA.AppLog.WriteEventEntry("Zatrzymanie limitu na komputer (" + this.ServiceName + "). Konfiguracja: " + limitCounter.LimitsXMLFile.ConfigurationFileName, EventLogEntryType.Information, DALDAZA.AppLog.LogAction.ServiceStop);
            DALDAZA.Debug.WriteInfo("+Zatrzymanie usługi.");
            DALDAZA.Debug.WriteInfo("====================================================================");

        }

        protected override void OnPause()
        {
            // Pausing stops the timer itself, unlike the ServiceIsPaused flag, which keeps the
            // timer running but skips counting; OnContinue restarts it.
            timeCounter.Stop();
            base.OnPause();
            DALDAZA.AppLog.WriteEventEntry("Wstrzymanie limitu na komputer.", EventLogEntryType.Information, DALDAZA.AppLog.LogAction.ServicePause);
            DALDAZA.Debug.WriteInfo("+Wstrzymanie usługi");
        }

        protected override void OnContinue()
        {
            timeCounter.Start();
            base.OnContinue();
            DALDAZA.AppLog.WriteEventEntry("Wznowienie limitu na komputer.", EventLogEntryType.Information, DALDAZA.AppLog.LogAction.ServiceContinue);
            DALDAZA.Debug.WriteInfo("+Wznowienie usługi");
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
        }

        void timeCounter_Elapsed(object sender, EventArgs e)
        {
            if (!limitCounter.ServiceIsPaused)
            {
                DALDAZA.Debug.WriteInfo("++Timer event - service running");
                // The cast applies to Interval before the integer division, so 60000 ms adds 60
                // seconds and 1500 ms adds 1; any interval under 1000 ms adds nothing.
                limitCounter.AddTime((int)timeCounter.Interval / 1000);
            }
            else
                DALDAZA.Debug.WriteInfo("++Timer event - service stopped");
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose and only when the field has been
            // set.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            AutoLog = false;
            CanHandleSessionChangeEvent = true;
            CanPauseAndContinue = true;
            ServiceName = "Child Guardian Service";
        }

        #endregion
    }
}
