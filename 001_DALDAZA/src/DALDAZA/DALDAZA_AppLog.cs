using System.Diagnostics;

namespace DALDAZA
{
    /// <summary>
    /// Entries of the event log.
    /// </summary>
    public static class AppLog
    {
        /// <summary>
        /// What an entry tells of, its event id
        /// </summary>
        public enum LogAction
        {
            ServiceStart = 1,
            ServiceStop,
            ServicePause,
            ServiceContinue,
            InstallService,
            UninstallService,
            LimitConfiguration,
            Logout,
            Summary,
            EnterCode,
            PauseCounting,
            ResumeCounting,
            ContinueLimitFromOsEvent,
            Error
        }

        /// <summary>
        /// Event log of the service; where not set, the Application log under Constans.ServiceName
        /// </summary>
        public static EventLog eventLog;

        /// <summary>
        /// Writes an entry with the action as its event id
        /// </summary>
        public static void WriteEventEntry(string message, EventLogEntryType type, LogAction action)
        {
            if (eventLog != null)
            {
                eventLog.WriteEntry(message, type, (int)action);
            }
            else
            {
                EventLog.WriteEntry(Constans.ServiceName, message, type, (int)action);
            }
        }
    }
}
