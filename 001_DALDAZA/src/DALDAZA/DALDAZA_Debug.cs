/*
 * Appends timestamped lines to a cgs_log.txt file kept in the folder of the executing assembly,
 * and stops that file from growing without bound. WriteInfo writes only when Constans.IsDebug is
 * true, while RemoveIfBig runs regardless of that flag. Both swallow every exception, so logging
 * never stops the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace DALDAZA
{
    public static class Debug
    {
        /// <summary>
        /// Writes a string to the log file when debugging is set in Constans 
        /// </summary>
        /// <param name="message"></param>
        public static void WriteInfo(string message)
        {
            if (Constans.IsDebug == true)
            {
                try
                {
                    string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    string path = Path.Combine(pathname, "cgs_log.txt");

                    // Opens in append mode with the system default encoding and creates the file
                    // if it is absent; each call opens and closes the file again.
                    StreamWriter outputFile = new StreamWriter(path, true, System.Text.Encoding.Default);
                    outputFile.WriteLine(DateTime.Now.ToString() + " " + message);
                    outputFile.Flush();
                    outputFile.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Gdy plik za długi, to usuwa i zaczyna od nowa inicjacją.
        /// </summary>
        public static void RemoveIfBig()
        {


            try
            {
                string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string path = Path.Combine(pathname, "cgs_log.txt");

                if (File.Exists(path) == true)
                {
                    // 3145728 bytes is 3 × 1024 × 1024, so a log just over three megabytes is
                    // deleted and restarted.
                    long maxLength = 3145728;
                    FileInfo f = new FileInfo(path);
                    if (f.Length > maxLength)
                    {
                        File.Delete(path);

                        // f.Length still gives the size measured before the delete, because
                        // FileInfo kept the value it read in the comparison above, so the new
                        // first line records the old size.
                        string message = "Init loga " + f.Length;
                        StreamWriter outputFile = new StreamWriter(path, true, System.Text.Encoding.Default);
                        outputFile.WriteLine(DateTime.Now.ToString() + " " + message);
                        outputFile.Flush();
                        outputFile.Close();
                    }
                }
            }
            catch { }
        }
    }
}
