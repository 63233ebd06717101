// Stand-in for Cassia (Windows terminal services sessions), which NuGet does not serve here: the sessions
// are the logins that `who -u` lists; the newest holds the console (Active), the others are Disconnected,
// as under fast user switching. Logoff sends SIGHUP to the login's process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cassia
{
    public enum ConnectionState
    {
        Active,
        Disconnected
    }

    public interface ITerminalServicesSession
    {
        ConnectionState ConnectionState { get; }

        string UserName { get; }

        void Logoff(bool synchronous);
    }

    public interface ITerminalServer : IDisposable
    {
        void Open();

        void Close();

        IList<ITerminalServicesSession> GetSessions();
    }

    public class TerminalServicesManager
    {
        public ITerminalServer GetLocalServer()
        {
            return new LocalServer();
        }
    }

    internal class LocalServer : ITerminalServer
    {
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// `who -u` columns: name, line, date, time, idle, pid, comment
        /// </summary>
        public IList<ITerminalServicesSession> GetSessions()
        {
            List<string[]> logins = Logins.Who();
            string[] newest = Logins.Newest(logins);
            return logins.Select(w => (ITerminalServicesSession)new Session(w[0], int.Parse(w[5]),
                w == newest ? ConnectionState.Active : ConnectionState.Disconnected)).ToList();
        }
    }

    internal class Session : ITerminalServicesSession
    {
        private readonly int processId;

        public Session(string userName, int processId, ConnectionState connectionState)
        {
            UserName = userName;
            this.processId = processId;
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; private set; }

        public string UserName { get; private set; }

        public void Logoff(bool synchronous)
        {
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-HUP " + processId) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
        }
    }
}
