/*
 * Sends a "Pause" or "Start" command from the command line to a running service that counts a
 * usage limit, and reports the result in message boxes. Main checks for administrator rights,
 * creates SettingsXMLFile and asks for the password before it handles any argument.
 * StartPauseService checks that the service is reachable, then sends the command over a named pipe
 * or through a pair of command and answer files, depending on DALDAZA.Constans.Communicator, and
 * returns the reply.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Pipes;
using DALDAZA;

namespace ChildGuardianStartPause
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            if (!LocalComputer.IsUserAdministrator())
            {
                MessageBox.Show("Czynność może być wykonana wyłącznie przez administratora!");
                return;
            }

            // The instance is not kept, so only its constructor's effects matter, and they happen
            // before the password prompt.
            new SettingsXMLFile();

            if (!DALDAZA.PasswordForm.DoYouKnowThePass())
            { return; }

            // Each argument is handled in order, so "Start Pause" sends both. Unknown arguments
            // are ignored, and with no arguments nothing is sent.
            foreach (var arg in args)
            {
                switch (arg)
                {
                    case "Pause":
                        StartPauseService("Pause");
                        break;
                    case "Start":
                        StartPauseService("Start");
                        break;
                    default:
                        break;
                }
            }
        }

        public static string StartPauseService(string command)
        {
            string text = "";
            // If the service is unreachable, no command is sent and an empty string is returned.
            if (!TestNetbiosServer.IsWorking())
            {
                MessageBox.Show("Brak połączenia z usługą");
                return text;
            }

            try
            {
                if (DALDAZA.Constans.Communicator == DALDAZA.Constans.CommunicationType.NamedPipes)
                {
                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".",
                                                 "CGSIN", PipeDirection.InOut))
                    {
                        // Waits up to 10000 ms for the server. A timeout throws, which the catch
                        // below reports.
                        pipeClient.Connect(10000);

                        StreamReader reader = new StreamReader(pipeClient);
                        StreamWriter writer = new StreamWriter(pipeClient);
                        // Flushing on each write sends the command before ReadLine blocks. Without
                        // it, both ends could wait on each other.
                        writer.AutoFlush = true;
                        writer.WriteLine(command);
                        text = reader.ReadLine();
                        // Only the exact reply "ok" shows a confirmation. Any other reply,
                        // including null from a closed pipe, is returned without a message.
                        if (text == "ok")
                        {
                            switch (command)
                            {
                                case "Pause":
                                    MessageBox.Show("Naliczanie limitu zostało wstrzymane");
                                    break;
                                case "Start":
                                    MessageBox.Show("Naliczanie limitu zostało wznowione");
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // The answers file is passed first and the commands file second.
                    text = FileServer.SendMessageToFile(DALDAZA.Constans.AnswersFile, DALDAZA.Constans.CommandsFile, command);
                    if (text == "ok")
                    {
                        switch (command)
                        {
                            case "Pause":
                                MessageBox.Show("Naliczanie limitu zostało wstrzymane");
                                break;
                            case "Start":
                                MessageBox.Show("Naliczanie limitu zostało wznowione");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wystąpił błąd: " + ex.Message);
            }
            // Holds whatever reply was received. It stays empty if a failure happened before any
            // reply.
            return text;
        }
    }
}
