using System.IO;
using System.Reflection;

namespace DALDAZA
{
    /// <summary>
    /// Settings shared by the service, the library and the tools.
    /// </summary>
    public static class Constans
    {
        /// <summary>
        /// Ways of finding the logged-on users.
        /// </summary>
        public enum UserTestType { ComputerSystem, Explorer, LoggedOnUser }

        /// <summary>
        /// Ways of passing requests between the tools and the service.
        /// </summary>
        public enum CommunicationType { NamedPipes, FILE }

        /// <summary>
        /// True: the service reports its work in cgs_log.txt
        /// </summary>
        public static bool IsDebug = true;

        /// <summary>
        /// Grace period after log on, in seconds
        /// </summary>
        public static int GracePeriod = 120;

        /// <summary>
        /// Length of a coupon code
        /// </summary>
        public static int CodeLength = 8;

        /// <summary>
        /// Time between two counts, in miliseconds
        /// </summary>
        public static double TimerInterval = 60000;

        /// <summary>
        /// Hour at which a new day of limits starts
        /// </summary>
        public static int NewDayStart = 0;

        /// <summary>
        /// How the logged-on users are found
        /// </summary>
        public static UserTestType UserTest = UserTestType.ComputerSystem;

        /// <summary>
        /// How the tools talk to the service
        /// </summary>
        public static CommunicationType Communicator = CommunicationType.NamedPipes;

        /// <summary>
        /// File of the requests in FILE mode
        /// </summary>
        public static string CommandsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "commands.txt");

        /// <summary>
        /// File of the answers in FILE mode
        /// </summary>
        public static string AnswersFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "answers.txt");

        /// <summary>
        /// Name of the service, also the source of its event log entries
        /// </summary>
        public static string ServiceName = "Child Guardian Service";

        /// <summary>
        /// Version of the program
        /// </summary>
        public static string Version = "4.12.3";

        /// <summary>
        /// Administrator's password, read from settings.xml
        /// </summary>
        public static string Password = "";
    }
}
