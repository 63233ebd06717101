using System.ServiceProcess;

namespace ChildGuardianService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks until stopped; must be started by the Service Control Manager.
            ServiceBase.Run(new ServiceBase[] { new ChildGuardianService() });
        }
    }
}
