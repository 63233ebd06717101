using System;
using System.IO;
using System.IO.Pipes;

namespace DALDAZA
{
    /// <summary>
    /// Tells whether the service answers requests.
    /// </summary>
    public static class TestNetbiosServer
    {
        /// <summary>
        /// FILE mode: the service's commands file exists; named pipes: the pipe CGSIN accepts a connection
        /// </summary>
        public static bool IsWorking()
        {
            if (Constans.Communicator == Constans.CommunicationType.FILE)
            {
                return File.Exists(Constans.CommandsFile);
            }
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "CGSIN", PipeDirection.InOut))
                {
                    pipeClient.Connect(1000);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
