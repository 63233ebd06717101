/*
 * Runs the service side of a line-based command channel: clients ask for time statistics, a config
 * pause, a time increase by code, or pausing and resuming the limit counter. Constans.Communicator
 * selects the transport, either a single-instance named pipe or a pair of shared command and
 * answer files handled through FileServer. StartServerStream must be called first, because it
 * stores the LimitCounter that every command uses and sets the listen flag. WaitForQuestions then
 * blocks in a loop until StopServerStream clears that flag. The flag is read only at the top of
 * each pass, so the loop ends only after the current wait for a client or message returns.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Security.AccessControl;


namespace DALDAZA
{
    public class NamedPipeServer
    {
        /// <summary>
        /// Volatile so a StopServerStream call from another thread is seen by the loop; the value
        /// is also copied into FileServer.ListenNext.
        /// </summary>
        volatile private bool listenNext=true;
        /// <summary>
        /// Shared counter that supplies statistics, pause state and code checks; it is null until
        /// StartServerStream runs.
        /// </summary>
        private volatile LimitCounter limitCounter;

        /// <summary>
        /// The ref parameter is only read, and the counter reference is kept for later requests.
        /// </summary>
        public void StartServerStream(ref LimitCounter limitCounter)
        {
            this.listenNext=true;
            // FileServer keeps its own copy of the flag, which the file transport reads.
            FileServer.ListenNext = listenNext;

            this.limitCounter = limitCounter;
        }
        /// <summary>
        /// Blocks the calling thread until StopServerStream is called and the current pass
        /// finishes.
        /// </summary>
        public void WaitForQuestions()
        {
            Debug.WriteInfo("++Petla WaitForQUestions");
            if (Constans.Communicator == Constans.CommunicationType.FILE)
            {
                Debug.WriteInfo("+++Komunikacja FILE");
                this.WaitForQuestionsFILE();
                return;
            }
            Debug.WriteInfo("+++Komunikacja NETBIOS");
            this.WaitForQuestionsNETBIOS();

        }

        /// <summary>
        /// Each pass creates a new pipe instance, serves one client and one command, then closes
        /// the pipe.
        /// </summary>
        private void WaitForQuestionsNETBIOS()
        {


            while (listenNext)
            {
                NamedPipeServerStream pipeServer=null;
                try
                {
                    // The interactive-users group name is found by its SID, so the rule below
                    // works on any system language, and it gives logged-on users read, write and
                    // instance rights on the pipe.
                    string interactiveusers = LocalComputer.GetSIDName(WKSID.InteractiveUsers);
                    PipeSecurity ps = new PipeSecurity();
                    PipeAccessRule par = new PipeAccessRule(interactiveusers,
                        PipeAccessRights.ReadData
                        | PipeAccessRights.WriteData
                        | PipeAccessRights.ReadAttributes
                        | PipeAccessRights.WriteAttributes
                        | PipeAccessRights.WriteExtendedAttributes
                        | PipeAccessRights.ReadExtendedAttributes
                        | PipeAccessRights.CreateNewInstance
                        | PipeAccessRights.ReadPermissions
                        , AccessControlType.Allow);

                    ps.AddAccessRule(par);
                    // Pipe "CGSIN" allows only one instance, and its 4096-byte buffers hold a
                    // whole short reply.
                    pipeServer = new NamedPipeServerStream("CGSIN", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 4096, 4096, ps);
                }
                catch (Exception ex)
                {
                    // If creation fails, pipeServer stays null, so WaitForConnection below throws,
                    // the second catch logs that, and the loop retries after this one-second
                    // pause.
                    Debug.WriteInfo("Wait For Questions error loop(1): " + ex.Message);
                    Thread.Sleep(1000);
                }
                try
                {

                    // Blocks until a client connects, and StopServerStream cannot interrupt this
                    // wait.
                    pipeServer.WaitForConnection();



                    StreamWriter writer = new StreamWriter(pipeServer);
                    StreamReader reader = new StreamReader(pipeServer);

                    // The first line is the command, and a client that closes without sending one
                    // yields null, which lands in the default branch.
                    String msg = reader.ReadLine();

                    switch (msg)
                    {
                        // Exchange: client sends "GetTime", server answers "OK", client sends a
                        // user name, server answers that user's statistics line.
                        case "GetTime":
                            Debug.WriteInfo("+++GetTime start");
                            writer.WriteLine("OK");
                            writer.Flush();
                            // The user name is upper-cased before lookup to match how the account
                            // lists in LocalComputer store names.
                            msg = reader.ReadLine();
                            string czasy = limitCounter.GetStatsForCurentUser(msg.ToUpper());
                            writer.WriteLine(czasy);
                            writer.Flush();

                            // The one-second pause before Disconnect gives the client time to
                            // read, because disconnecting a pipe discards data still in its
                            // buffer.
                            Thread.Sleep(1000);

                            pipeServer.Disconnect();
                            pipeServer.Close();
                            Debug.WriteInfo("+++GetTime stop Raport: "+czasy);
                            break;
                        // RereadConfig calls PauseWritingConfig on the counter and answers "ok".
                        case "RereadConfig":
                            Debug.WriteInfo("+++RereadConfig start");
                            limitCounter.PauseWritingConfig();
                            writer.WriteLine("ok");
                            writer.Flush();
                            Thread.Sleep(1000);
                            pipeServer.Disconnect();
                            pipeServer.Close();
                            Debug.WriteInfo("+++RereadConfig stop");
                            break;
                        // Exchange: server sends "GetCode", reads the code, sends "GetUser", reads
                        // the user name, and finally answers "OK|<time>" or "Bad".
                        case "TryIncrease":
                            Debug.WriteInfo("+++Increase start");
                            Debug.WriteInfo("Sending GetCode");
                            writer.WriteLine("GetCode");
                            writer.Flush();
                            msg = reader.ReadLine();
                            Debug.WriteInfo("Received code");
                            Debug.WriteInfo("Sending GetUser");
                            writer.WriteLine("GetUser");
                            writer.Flush();
                            string user = reader.ReadLine();
                            Debug.WriteInfo("Received "+user);

                            // TestCode returns the matching Increase, or null when the code is not
                            // accepted for that user.
                            Increase increase = limitCounter.IncreaseXMLFile.TestCode(user.ToUpper(), msg, limitCounter);
                            if (increase != null)
                            {

                                // The reply carries the granted time after the "|" separator, for
                                // example "OK|30".
                                writer.WriteLine("OK|" + increase.Time);
                            }
                            else
                            {

                                writer.WriteLine("Bad");
                            }
                            writer.Flush();


                            Thread.Sleep(1000);

                            pipeServer.Disconnect();
                            pipeServer.Close();
                            Debug.WriteInfo("+++Increase stop z efektem " + (increase!=null?increase.Time.ToString():"BRAK"));
                            break;
                        // Pause and Start set ServiceIsPaused on the shared counter, answer "ok"
                        // and record the change in the application event log.
                        case "Pause":
                            Debug.WriteInfo("+++Otrzymalem komunikat PAUSE");
                            limitCounter.ServiceIsPaused = true;
                            writer.WriteLine("ok");
                            writer.Flush();
                            Thread.Sleep(1000);

                            pipeServer.Disconnect();
                            pipeServer.Close();
                            Debug.WriteInfo("+++Stan zmieniony na PAUSE (" + limitCounter.ServiceIsPaused.ToString() + ")");
                            AppLog.WriteEventEntry("Wstrzymano naliczanie limitu", System.Diagnostics.EventLogEntryType.Information, AppLog.LogAction.PauseCounting);
                            break;
                        case "Start":
                            Debug.WriteInfo("+++Otrzymalem komunikat START");
                            limitCounter.ServiceIsPaused = false;
                            writer.WriteLine("ok");
                            writer.Flush();
                            Thread.Sleep(1000);
                            pipeServer.Disconnect();
                            pipeServer.Close();
                            Debug.WriteInfo("+++Stan zmieniony na START (" + limitCounter.ServiceIsPaused.ToString() + ")");
                            AppLog.WriteEventEntry("Wznowiono naliczanie limitu", System.Diagnostics.EventLogEntryType.Information, AppLog.LogAction.ResumeCounting);
                            break;
                        // Unknown commands still get a reply, so a waiting client is not left
                        // blocked on its read.
                        default:
                            Debug.WriteInfo("+++Nieznany komunikat!");
                            writer.WriteLine("Sorry - not proper command");
                            writer.Flush();
                            Thread.Sleep(1000);
                            pipeServer.Disconnect();
                            pipeServer.Close();
                            break;

                    }

                }
                catch (Exception ex)
                {

                    Debug.WriteInfo("Wait For Questions error loop(2): "+ex.Message);
                    // Closing here frees the single pipe instance so the next pass can create a
                    // new one.
                    if (pipeServer != null)
                    {
                        pipeServer.Close();
                    }
                }




            }
        }


        /// <summary>
        /// File transport: each pass makes sure both files exist and are shared, then handles one
        /// command read from the commands file and writes the reply to the answers file.
        /// </summary>
        private void WaitForQuestionsFILE()
        {
            while (listenNext)
            {
                //do komunikacji w tym przypadku używamy pliku.
                string commandsFile = Constans.CommandsFile;
                string answersFile = Constans.AnswersFile;





                //przygotowujemy plik comunikacyjny - jesli sie nie udalo - sleeep i czekamy dalej bez wyjątku
                try
                {
                    // Files are created empty and closed at once, so later access through
                    // FileServer does not hit a handle still open here.
                    if (!System.IO.File.Exists(commandsFile))
                    {
                        System.IO.File.Create(commandsFile).Close();
                    }
                    if (!System.IO.File.Exists(answersFile))
                    {
                        System.IO.File.Create(answersFile).Close();
                    }

                    // The World SID is translated to this system's name for Everyone, which gets
                    // Modify on the commands file so clients can write to it and Read on the
                    // answers file so they can read replies.
                    string worldAccount = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).ToString();
                    FilePermissions.AddFileSecurity(commandsFile, worldAccount, FileSystemRights.Modify, AccessControlType.Allow);
                    // A failure in setup is logged and paused for a second, and the pass still
                    // goes on to wait for a message.
                    FilePermissions.AddFileSecurity(answersFile, worldAccount, FileSystemRights.Read, AccessControlType.Allow);
                }
                catch (Exception ex)
                {
                    Debug.WriteInfo("Wait For Questions error loop(1): " + ex.Message);
                    Thread.Sleep(1000);
                }




                try
                {
                    // Gets the next command text from the commands file through FileServer.
                    string msg = FileServer.WaitForMessageFromFile(commandsFile);
                    switch (msg)
                    {
                        case "GetTime":
                            Debug.WriteInfo("+++GetTime start");
                            // Unlike the pipe transport, no user name is read from the client, and
                            // the counter's current-user form of the statistics is sent.
                            msg = limitCounter.GetStatsForCurrentUser_0();
                            FileServer.SendMessageToFile(answersFile, msg);
                            Debug.WriteInfo("+++GetTime stop Raport: " + msg);
                            break;
                        case "RereadConfig":
                            Debug.WriteInfo("+++RereadConfig start");
                            limitCounter.PauseWritingConfig();
                            FileServer.SendMessageToFile(answersFile, "ok");
                            Debug.WriteInfo("+++RereadConfig stop");
                            break;
                        case "TryIncrease":
                            Debug.WriteInfo("+++Increase start");
                            // The three-argument SendMessageToFile takes both file names and the
                            // "GetCode" prompt, and its return value is used as the client's code.
                            string answercode = FileServer.SendMessageToFile(commandsFile, answersFile, "GetCode");
                            Debug.WriteInfo("Serwer - pisze do Answer GetCode i czytam z command");

                            // The user is taken from the counter's current session rather than
                            // from the client, so a code is checked against whoever holds the
                            // session.
                            Increase increase = limitCounter.IncreaseXMLFile.TestCode(limitCounter.GetCurrentSessionUserName(), answercode, limitCounter);
                            if (increase != null)
                            {

                                FileServer.SendMessageToFile(answersFile, "OK|" + increase.Time);
                            }
                            else
                            {

                                FileServer.SendMessageToFile(answersFile, "Bad");
                            }
                            Debug.WriteInfo("Serwer - pisze do Answer  ok lub bad");
                            Debug.WriteInfo("+++Increase stop z efektem " + (increase != null ? increase.Time.ToString() : "BRAK"));
                            break;
                        case "Pause":
                            Debug.WriteInfo("+++Otrzymalem komunikat PAUSE");
                            limitCounter.ServiceIsPaused = true;
                            FileServer.SendMessageToFile(answersFile, "ok");
                            Debug.WriteInfo("+++Stan zmieniony na PAUSE (" + limitCounter.ServiceIsPaused.ToString() + ")");
                            AppLog.WriteEventEntry("Wstrzymano naliczanie limitu", System.Diagnostics.EventLogEntryType.Information, AppLog.LogAction.PauseCounting);
                            break;
                        case "Start":
                            Debug.WriteInfo("+++Otrzymalem komunikat START");
                            limitCounter.ServiceIsPaused = false;
                            FileServer.SendMessageToFile(answersFile, "ok");
                            Debug.WriteInfo("+++Stan zmieniony na START (" + limitCounter.ServiceIsPaused.ToString() + ")");
                            AppLog.WriteEventEntry("Wznowiono naliczanie limitu", System.Diagnostics.EventLogEntryType.Information, AppLog.LogAction.ResumeCounting);
                            break;
                        default:
                            Debug.WriteInfo("+++Nieznany komunikat!");
                            FileServer.SendMessageToFile(answersFile, "Sorry - not proper command");
                            break;

                    }


                }
                catch (Exception ex)
                {

                    // Errors are logged and the loop goes on with the next pass, and this
                    // transport keeps no stream open between passes.
                    Debug.WriteInfo("Wait For Questions error loop(2): " + ex.Message);
                }




            }

        }


        /// <summary>
        /// Clears the listen flag for this loop and for FileServer, and in file mode deletes the
        /// commands file; the loop stops only after the wait in progress returns.
        /// </summary>
        public void StopServerStream()
        {
            this.listenNext = false;
            FileServer.ListenNext = listenNext;
            if (Constans.Communicator == Constans.CommunicationType.FILE)
            {
                // The answers file is left in place, and the next file-mode pass would create the
                // commands file again.
                File.Delete(Constans.CommandsFile);
            }
        }

    }
}
