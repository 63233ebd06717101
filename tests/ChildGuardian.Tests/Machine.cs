/*
 * Helpers shared by the tests: they find and delete the data files kept beside the DALDAZA
 * assembly, seed a per-user limit, run commands and read their standard output, and make real
 * logons that `who` lists. LogOn creates the account if needed and starts `login -f` in a detached
 * tmux session; LogOff kills that session. Both poll through WaitFor, which gives a condition
 * about ten seconds. SetInstallDate replaces the install date value in the local machine registry
 * and returns the old one, so a test can put it back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DALDAZA;
using Xunit;

namespace ChildGuardian.Tests
{
    /// <summary>
    /// The data files beside DALDAZA.dll and real logins of this machine (root, useradd, tmux and login -f).
    /// </summary>
    internal static class Machine
    {
        internal static string Dir
        {
            // The folder the assembly was loaded from, so the data files resolve there whatever
            // the current directory is.
            get { return Path.GetDirectoryName(typeof(LimitCounter).Assembly.Location); }
        }

        internal static void CleanDataFiles()
        {
            // File.Delete does not throw for a missing file, so cleaning an already clean folder
            // passes.
            foreach (string file in new[] { "limit.xml", "increase.xml", "daylimit.xml", "daylimit.res", "crossroad.bin", "summary.xml", "dayhour.xml", "settings.xml", "commands.txt", "answers.txt" })
            {
                File.Delete(Path.Combine(Dir, file));
            }
            // Puts the communicator and password back to a fixed state, so a test that changed
            // them does not affect the next one.
            Constans.Communicator = Constans.CommunicationType.NamedPipes;
            Constans.Password = "";
        }

        internal static void WriteLimit(string userName, int minutes)
        {
            LimitsXMLFile limits = new LimitsXMLFile();
            // Minutes become seconds: 5 is stored as 300, dated today.
            limits.limitList.Add(new Limit(userName, minutes * 60, 0, 0, DateTime.Today, "", 0, 0, 0, 0, 0, 0, 0));
            limits.SaveXMLToFile();
        }

        internal static string Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // Reading all the output before WaitForExit keeps a child that fills the pipe
                // buffer from blocking both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        internal static bool IsLoggedOn(string userName)
        {
            // Matching the name plus a space keeps "kasia" from matching a line for "kasia2".
            return Run("who", "").Split('\n').Any(l => l.StartsWith(userName + " "));
        }

        /// <summary>
        /// Logs the user on in a terminal, as the README says; login writes the utmp entry that `who` reads
        /// </summary>
        internal static void LogOn(string userName)
        {
            // useradd runs only when `id` fails, so an existing account is reused; touching utmp
            // makes sure the file exists.
            Run("sh", "-c \"id " + userName + " >/dev/null 2>&1 || useradd -m " + userName + "; touch /var/run/utmp\"");
            if (!IsLoggedOn(userName))
            {
                // The session is named cg_ plus the user, which is the name LogOff kills.
                Run("tmux", "new-session -d -s cg_" + userName + " 'login -f " + userName + "'");
            }
            Assert.True(WaitFor(() => IsLoggedOn(userName)), userName + " not logged on");
        }

        internal static void LogOff(string userName)
        {
            Run("tmux", "kill-session -t cg_" + userName);
            // The result is ignored, so a user still listed does not fail teardown.
            WaitFor(() => !IsLoggedOn(userName));
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            // Up to 100 checks 100 ms apart, about ten seconds; the last call reports the state
            // after the final sleep.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Sets the install date that the licence counts the trial from, null removes its key; returns the value it replaces
        /// </summary>
        internal static object SetInstallDate(object value)
        {
            Microsoft.Win32.RegistryKey machine = Microsoft.Win32.Registry.LocalMachine;
            object previous = null;
            using (Microsoft.Win32.RegistryKey key = machine.OpenSubKey("Software\\AllaTix\\ReaInsMed"))
            {
                // A missing key gives null, which a later call with that value treats as removal.
                previous = key == null ? null : key.GetValue("ReaInsDat");
            }
            // With false no exception is thrown when the key is absent; deleting the whole key
            // leaves only the value written below.
            machine.DeleteSubKeyTree("Software\\AllaTix\\ReaInsMed", false);
            if (value != null)
            {
                using (Microsoft.Win32.RegistryKey key = machine.CreateSubKey("Software\\AllaTix\\ReaInsMed"))
                {
                    key.SetValue("ReaInsDat", value);
                }
            }
            return previous;
        }
    }
}
