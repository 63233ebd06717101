/*
 * Uses Cassia's terminal services API to log off every local session whose user name matches the
 * given one, compared in upper case, with a debug line written before each log off.
 */
using Cassia;

namespace DALDAZA
{
    /// <summary>
    /// Logs users off this computer.
    /// </summary>
    public static class LogOut
    {
        /// <summary>
        /// Logs off each session of the user
        /// </summary>
        public static void LogOffUserFromLocalComputer(string userName)
        {
            var manager = new TerminalServicesManager();
            using (ITerminalServer server = manager.GetLocalServer())
            {
                server.Open();
                foreach (ITerminalServicesSession session in server.GetSessions())
                {
                    // A session with a null UserName is skipped, so ToUpper is not called on null.
                    if (session.UserName != null && session.UserName.ToUpper() == userName.ToUpper())
                    {
                        Debug.WriteInfo("+++++LogOff sesji użytkownika " + userName);
                        // Passing false asks for a log off without waiting, so the loop does not
                        // block on each session.
                        session.Logoff(false);
                    }
                }
                server.Close();
            }
        }
    }
}
