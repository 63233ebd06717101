// Part of the stand-ins for System.Management and Cassia: the logins of this machine, as `who` lists them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal static class Logins
{
    /// <summary>
    /// The logins that `who -u` lists: name, line, date, time, idle, pid and comment.
    /// </summary>
    internal static List<string[]> Who()
    {
        ProcessStartInfo info = new ProcessStartInfo("who", "-u") { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process who = Process.Start(info))
        {
            string output = who.StandardOutput.ReadToEnd();
            who.WaitForExit();
            return output.Split('\n').Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length >= 6).ToList();
        }
    }

    /// <summary>
    /// The newest login, the one that holds the console; of logins in the same minute the one with the later process.
    /// </summary>
    internal static string[] Newest(List<string[]> logins)
    {
        return logins.OrderBy(w => w[2] + " " + w[3]).ThenBy(w => int.Parse(w[5])).LastOrDefault();
    }
}
