using System;
using System.IO;
using System.Threading;

namespace DALDAZA
{
    /// <summary>
    /// Requests and answers between the tools and the service over files (FILE mode).
    /// </summary>
    public static class FileServer
    {
        /// <summary>
        /// False stops the waiting for a message
        /// </summary>
        public static volatile bool ListenNext = true;

        /// <summary>
        /// Waits until the file holds a message, empties the file and returns the message; null when listening stops
        /// </summary>
        public static string WaitForMessageFromFile(string file)
        {
            while (ListenNext)
            {
                string msg = TakeMessage(file);
                if (msg != "")
                {
                    return msg;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Writes the message into the file; while the other side holds the file to take its message, tries again
        /// </summary>
        public static void SendMessageToFile(string file, string message)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    File.WriteAllText(file, message);
                    return;
                }
                catch (IOException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Writes the message into writeFile and returns the answer that arrives in readFile
        /// </summary>
        public static string SendMessageToFile(string readFile, string writeFile, string message)
        {
            SendMessageToFile(writeFile, message);
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                string answer = TakeMessage(readFile);
                if (answer != "")
                {
                    return answer;
                }
            }
            throw new TimeoutException("Brak odpowiedzi w " + readFile);
        }

        /// <summary>
        /// Reads the message in the file and empties it, so that each message is read once
        /// </summary>
        private static string TakeMessage(string file)
        {
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    string msg = new StreamReader(stream).ReadToEnd().Trim();
                    if (msg != "")
                    {
                        stream.SetLength(0);
                    }
                    return msg;
                }
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
