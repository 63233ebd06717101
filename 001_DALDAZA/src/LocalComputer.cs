/*
 * Collects facts about the local Windows machine and its accounts through WMI, the WinNT directory
 * provider and the Windows security principal classes, and starts programs with or without an
 * elevation prompt. Every member is static, no state is shared and nothing is cached, so each call
 * queries the system again. Account and group names come back upper-cased. GetActiveUsers picks
 * one of three active-user strategies from Constans.UserTest. The active-user queries catch and
 * log their own errors and return whatever they gathered before the failure, while the other
 * queries, except the two process launchers, let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices;
using System.Data;


using System.Linq;

namespace DALDAZA
{
    public class LocalComputer
    {
        /// <summary>
        /// Returns the current Windows identity's name without its domain or machine prefix, for
        /// example "PC01\jan" gives "jan".
        /// </summary>
        public static String GetShortUserName()
        {
            var name=System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            // When there is no backslash, IndexOf gives -1, so the cut starts at 0 with the full
            // length and the name comes back unchanged.
            name = name.Substring(name.IndexOf("\\") + 1, name.Length - name.IndexOf("\\") - 1);
            return name;
        }

        /// <summary>
        /// Keeps tooltip text under 64 characters; candidateText must not be null.
        /// </summary>
        public static string GetGoodTooltipText(string candidateText)
        {
            if (candidateText.Length<64)
            {
                return candidateText;
            }
            // A string of 63 characters or fewer is returned as is, while anything longer, 64
            // characters included, is cut to its first 63.
            return candidateText.Substring(0, 63);
        }


        /// <summary>
        /// Lists local user accounts by walking the WinNT provider's children of this computer and
        /// keeping only entries whose schema class is "User".
        /// </summary>
        public static List<Dictionary> GetAllUsersDirEntry()
        {
            List<Dictionary> l = new List<Dictionary>();

            DirectoryEntry dirEntry = new DirectoryEntry();
            dirEntry.Path = "WinNT://" + Environment.MachineName + ",computer";

            foreach (DirectoryEntry e in dirEntry.Children)
            {
                if (e.SchemaClassName == "User")
                {
                    int flags = (int)e.Properties["UserFlags"].Value;
                    // Each entry pairs the upper-cased account name with the upper-cased Username
                    // of the binding, or "" when that is null.
                    l.Add(new Dictionary(e.Name.ToUpper(), (e.Username == null ? "" : e.Username.ToUpper())));
                }
                // Every child is disposed, users or not, because each enumerated DirectoryEntry
                // holds its own native binding.
                e.Dispose();
            }
            dirEntry.Dispose();
            return l;
        }


        /// <summary>
        /// Entry point for the account list; it uses the WMI query, not the WinNT directory walk.
        /// </summary>
        public static List<Dictionary> GetAllUsers()
        {
            return GetAllUsersWMI();
            
        }


         /// <summary>
         /// Queries Win32_UserAccount and pairs each upper-cased account name with its upper-cased
         /// full name, in the order WMI returns them.
         /// </summary>
         public static List<Dictionary> GetAllUsersWMI()
        {
            List<Dictionary> l = new List<Dictionary>();
            var usersSearcher = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount"));
            foreach (var userManagementObject in usersSearcher.Get())
            {
                // ToString on a missing property value would throw, so accounts without a Name or
                // FullName property end the enumeration with an exception.
                l.Add(new Dictionary(userManagementObject["Name"].ToString().ToUpper(), userManagementObject["FullName"].ToString().ToUpper()));
            }
            return l;
        }

         /// <summary>
         /// Builds a "Users" table where Name holds the upper-cased account name and FullName holds
         /// a display label built from the name and, when useful, the full name.
         /// </summary>
         public static DataTable GetAllUsersWMI_DT()
         {
            DataTable l = new DataTable("Users");
            // Create new DataColumn, set DataType, ColumnName and add to DataTable
            l.Columns.Add(new DataColumn("Name", typeof(string)));
            // Create second column and add to table
            l.Columns.Add(new DataColumn("FullName", typeof(string)));

            var usersSearcher = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount"));
            foreach (var userManagementObject in usersSearcher.Get())
            {
                DataRow r = l.NewRow();
                r["FullName"] = userManagementObject["Name"].ToString().ToUpper();
                //jesli full name nie jest pusty i nie jest taki sam jak nazwa konta, to dodajemy go do wyspisu w nawiasach bez biegu granicznego
                if ((userManagementObject["FullName"].ToString()!="") && (userManagementObject["FullName"].ToString() != userManagementObject["Name"].ToString()))
                {
                    // The full name is added only when it is non-empty and differs from the
                    // account name, compared in its original casing, so Name "jan" with FullName
                    // "Jan Kowalski" gives "JAN (JAN KOWALSKI)", while an empty full name leaves
                    // just "JAN".
                    r["FullName"] += " " + "(" + userManagementObject["FullName"].ToString().ToUpper() + ")";

                }
                r["Name"] = userManagementObject["Name"].ToString().ToUpper();
                l.Rows.Add(r);

            }

            return l;
         }

        /// <summary>
        /// Returns the upper-cased names of the direct members of the local Administrators group,
        /// found by its well-known SID rather than by a fixed name.
        /// </summary>
        public static List<string> GetAdmins()
        {
            List<string> l = new List<string>();

            //pobranie nazwy grupy z rekordu SID
            string groupName = LocalComputer.GetSIDName(WKSID.Administrators);
            //jesli jest jakis localhost\ do obcinamy
            if (groupName.Contains('\\')) groupName = groupName.Substring(groupName.IndexOf('\\') + 1, groupName.Length - groupName.IndexOf('\\') - 1);

            // Translating the SID yields the group name as this machine spells it, such as
            // "BUILTIN\Administrators", and the text up to the backslash is dropped because Find
            // below expects the bare name.
            DirectoryEntry dirEntry = new DirectoryEntry();
            dirEntry.Path = "WinNT://" + Environment.MachineName + ",computer";
            //podaje name grupy a group wskazuje na ze to grupa  i wywoluje metode members
            //ktora zwraca wszystkich uzytkownikow w parze plus name gruop
            DirectoryEntry group = dirEntry.Children.Find(groupName, "group");
            // The ADSI "members" method returns COM objects, one per member, which are cast to
            // IEnumerable and each wrapped in a DirectoryEntry to read its Name.
            foreach (object o in (System.Collections.IEnumerable)group.Invoke("members", null))
            {
                DirectoryEntry de = new DirectoryEntry(o);
                l.Add(de.Name.ToUpper());
                de.Dispose();
            }
            group.Dispose();
            dirEntry.Dispose();
            return l;
        }

        /// <summary>
        /// Turns a SID string into "DOMAIN\name" form; an unparsable SID or one with no account
        /// mapping makes the framework throw.
        /// </summary>
        public static string GetSIDName(string SID)
        {
            return new SecurityIdentifier(SID).Translate(typeof(NTAccount)).ToString();
        }

        /// <summary>
        /// True only when the process token holds the Administrators role, which under UAC means
        /// the process is running elevated; it performs the same check as IsUserAdministrator.
        /// </summary>
        public static bool HaveIUAC()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole
             (WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts fileName with the given arguments and does not wait for it to finish.
        /// </summary>
        public static void RunElevated(string fileName, string parameters)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            // The "runas" verb asks the shell to start the program elevated, which shows the UAC
            // consent prompt.
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            processInfo.Arguments = parameters;
            try
            {
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
            	// Any start failure, including the user declining the elevation prompt, is shown
            	// in a message box instead of being thrown.
            	MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same as RunElevated without the runas verb, so the program inherits the caller's token.
        /// </summary>
        public static void RunNonElevated(string fileName, string parameters)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = fileName;
            processInfo.Arguments = parameters;
            try
            {
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the current process token is in the Administrators role.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// Returns the processorID of the first processor WMI lists, or an empty string when there
        /// are none.
        /// </summary>
        private static string GetCPUInfo()
        {
            string cpuInfo = string.Empty;
            ManagementClass mc = new ManagementClass("win32_processor");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                //for extra uniquness - only for the first CPU !!! Strange - Can be identical to another machine eg 6330
                if (cpuInfo == "")
                {
                    // The first instance always passes the empty check, and break stops the loop
                    // there, so later processors are never read.
                    cpuInfo = mo.Properties["processorID"].Value.ToString();
                    break;
                }
            }
            return cpuInfo;
        }
        /// <summary>
        /// Reads the volume serial number of the logical disk whose letter is given without a
        /// colon, such as "c".
        /// </summary>
        private static string GetDiskInfo(string letter)
        {
            // The WMI object path is built as win32_logicaldisk.deviceid="c:", and Get() loads its
            // properties before the serial is read.
            ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + letter + @":""");
            dsk.Get();
            return dsk["VolumeSerialNumber"].ToString();
        }

        /// <summary>
        /// Builds a machine code by interleaving the C: volume serial with the first processor ID,
        /// one character from each in turn.
        /// </summary>
        public static string GetComputerUniqueCode()
        {
            string partitionSerial = GetDiskInfo("c");
            string cpuSerial = GetCPUInfo();
            string theValue = "";
            // The pair count is the shorter of the two strings, capped at 16, so the result has at
            // most 32 characters, for example serial "ABCD" with CPU ID "12345" gives "A1B2C3D4".
            for (int i = 0; i < Math.Min(Math.Min(partitionSerial.Length,cpuSerial.Length),16); i++)
            {
                theValue = theValue + partitionSerial[i]+cpuSerial[i];
            }
            return theValue;
        }

        /// <summary>
        /// Maps Environment.OSVersion's platform and major and minor numbers to a short Windows
        /// name.
        /// </summary>
        public static string GetOSVersion()
        {
                PlatformID os = Environment.OSVersion.Platform;
                switch (os)
                {
                    case PlatformID.Win32S:
                        return "Win 3.1";
                    case PlatformID.Win32Windows:
                        switch (Environment.OSVersion.Version.Minor)
                        {
                            case 0:
                                return "Win95";
                            case 10:
                                return "Win98";
                            case 90:
                                return "WinME";
                            default:
                                return "Unknown";
                        }
                    case PlatformID.Win32NT:
                        switch (Environment.OSVersion.Version.Major)
                        {
                            case 3:
                                return "NT 3.51";
                            case 4:
                                return "NT 4.0";
                            case 5:
                                switch (Environment.OSVersion.Version.Minor)
                                {
                                    case 0:
                                        return "Win2000";
                                    case 1:
                                        return "WinXP";
                                    case 2:
                                        return "Win2003";
                                }
                                // NT 5.x with a minor number above 2 breaks out here and ends at
                                // "Next".
                                break;
                            case 6:
                                switch (Environment.OSVersion.Version.Minor)
                                {
                                    case 0:
                                        return "Vista/Win2008Server";
                                    case 1:
                                        return "Win7/Win2008Server R2";
                                    case 2:
                                        return "Win8/Win2012Server";
                                    default:
                                        return "Unknown";
                                }
                        }
                        // NT major versions other than 3, 4, 5 and 6 also end at "Next", while an
                        // unmatched 6.x minor returns "Unknown".
                        break;
                    case PlatformID.WinCE:
                        return "Win CE";
                }
                return "Next";
        }

        /// <summary>
        /// Waits about the requested time in 250 ms steps, so 600 gives three steps and 750 ms, and
        /// zero or a negative value returns at once.
        /// </summary>
        public static void ProcessAndSleep(int miliseconds)
        {
            int czas=0;
            while (czas<miliseconds)
            {
                System.Threading.Thread.Sleep(250);
                czas+=250;
                // Pumping the message loop between naps keeps the UI responsive, but it also lets
                // other UI event handlers run during the wait.
                Application.DoEvents();


            }
            

        }


        /// <summary>
        /// Chooses the active-user detection strategy from Constans.UserTest, and any value other
        /// than the two named cases uses Win32_ComputerSystem.
        /// </summary>
        public static List<string> GetActiveUsers()
        {
            List<string> l = new List<string>();
            switch (Constans.UserTest)
            {
                case Constans.UserTestType.Explorer:
                     l = LocalComputer.GetActiveUsersFromExplorerOnly();
                    break;
                // The LoggedOnUser setting runs the Explorer-plus-other-processes scan, not
                // GetActiveUsersFromLoggedOnUsers.
                case Constans.UserTestType.LoggedOnUser:
                    l = LocalComputer.GetActiveUsersFromExplorerAndOtherProcesses();
                    break;
                default:
                     l = LocalComputer.GetActiveUsersFromComputerSystem();
                    break;

            }

            return l;
        }

        /// <summary>
        /// Returns the console user reported by Win32_ComputerSystem, upper-cased and without its
        /// domain.
        /// </summary>
        public static List<string> GetActiveUsersFromComputerSystem()
        {
            List<string> l = new List<string>();

            try
            {
                ManagementObjectSearcher cs = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                foreach (ManagementObject queryObj in cs.Get())
                {

                    // UserName is null when nobody is signed in at the console, and then the list
                    // stays empty.
                    if (queryObj["UserName"] != null)
                    {
                        string currentUser = queryObj["UserName"].ToString();
                        if (currentUser.Contains("\\"))
                        {
                            // Only the segment after the first backslash is kept, so "DOM\jan"
                            // gives "jan".
                            currentUser = currentUser.Split('\\')[1];
                        }
                        // The duplicate test compares the name before upper-casing against stored
                        // names that are upper-cased.
                        if (l.Exists(x => x == currentUser) == false)
                        {
                            l.Add(currentUser.ToUpper());
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the list gathered so far is returned.
                Debug.WriteInfo("+++ERROR GETTING COMPUTERSYSTEM "+ex.Message);
            }

            return l;
        }

        /// <summary>
        /// Collects users in two passes: first the owners of Explorer.exe processes, then one owner
        /// per interactive session taken from any process in it.
        /// </summary>
        public static List<string> GetActiveUsersFromExplorerAndOtherProcesses()
        {
            List<string> l = new List<string>();

            try
            {
                // Pass one mirrors GetActiveUsersFromExplorerOnly, and a failure there is logged
                // without stopping pass two.
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE Name = 'Explorer.exe'");
                foreach (ManagementObject queryObj in searcher.Get())
                {

                    if (queryObj["ExecutablePath"] != null)
                    {
                        String[] OwnerInfo = new String[2];
                        // GetOwner fills the array's two out values in place, the user name at
                        // index 0 and the domain at index 1.
                        queryObj.InvokeMethod("GetOwner", OwnerInfo);

                        if (OwnerInfo[0] != null && l.Exists(x => x == OwnerInfo[0].ToUpper()) == false)
                        {
                            l.Add(OwnerInfo[0].ToUpper());
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteInfo("+++ERROR GETTING PROCESS OWNER (1) " + ex.Message);
            }

            // Lists the sessions already credited to a user, so each session contributes at most
            // one owner in pass two.
            List<int> sessionsInspected = new List<int>();
            try
            {
                // Session 0 is excluded because it holds services, not interactive logons, and
                // processes whose ExecutablePath WMI does not return are skipped.
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE SessionId>0");
                foreach (ManagementObject queryObj in searcher.Get())
                {

                    if (queryObj["ExecutablePath"] != null)
                    {
                        
                        int sessionId = 0;
                        int.TryParse(queryObj["SessionId"].ToString(), out sessionId);
                        // A session is marked only after an accepted owner is found, so a session
                        // whose first processes belong to SYSTEM keeps being examined.
                        if (!sessionsInspected.Contains(sessionId))
                        {
                            String[] OwnerInfo = new String[2];
                            queryObj.InvokeMethod("GetOwner", OwnerInfo);

                            // Owners named SYSTEM or in the "Window Manager" domain are skipped so
                            // system-run processes inside user sessions are not counted as users.
                            if ((OwnerInfo[0] != null) && (OwnerInfo[0].ToUpper() != "SYSTEM") && (OwnerInfo[1].ToUpper() != "WINDOW MANAGER"))
                            {
                                if (l.Exists(x => x == OwnerInfo[0].ToUpper()) == false)
                                {
                                    l.Add(OwnerInfo[0].ToUpper());
                                }
                                // Marking is done even when the owner was already listed from
                                // another session or from pass one.
                                sessionsInspected.Add(sessionId);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteInfo("+++ERROR GETTING PROCESS OWNER (2) " + ex.Message);
            }


            return l;
        }

        /// <summary>
        /// Returns the distinct upper-cased owners of Explorer.exe processes, one per user however
        /// many shells they run.
        /// </summary>
        public static List<string> GetActiveUsersFromExplorerOnly()
        {
            List<string> l = new List<string>();

            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE Name = 'Explorer.exe'");
                foreach (ManagementObject queryObj in searcher.Get())
                {

                    if (queryObj["ExecutablePath"] != null)
                    {
                        String[] OwnerInfo = new String[2];
                        queryObj.InvokeMethod("GetOwner", OwnerInfo);
                        // The owner is upper-cased once here, so a null owner is skipped and the
                        // duplicate test matches the stored form.
                        string user = OwnerInfo[0] == null ? null : OwnerInfo[0].ToUpper();
                        if (user != null && l.Exists(x => x == user) == false)
                        {
                            l.Add(OwnerInfo[0].ToUpper());
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteInfo("+++ERROR GETTING PROCESS OWNER (1) " + ex.Message);
            }

            return l;
        }

        /// <summary>
        /// Lists users from Win32_LoggedOnUser logon links, one entry per link and with no
        /// duplicate removal.
        /// </summary>
        public static List<string> GetActiveUsersFromLoggedOnUsers()
        {
            List<string> l = new List<string>();
            try
            {
                var searcher = new ManagementObjectSearcher("select Antecedent from Win32_LoggedOnUser");
                foreach (ManagementObject queryObj in searcher.Get())
                {

                    if (queryObj["Antecedent"] != null)
                    {
                        string antecedent = queryObj["Antecedent"].ToString();
                        // Antecedent is a WMI object path ending in Name="user", and the text
                        // after the 6-character marker Name=" is kept with the closing quote
                        // trimmed; if the marker is missing, IndexOf gives -1 and the cut starts
                        // at index 5.
                        l.Add(antecedent.Substring(antecedent.IndexOf("Name=\"") + 6).TrimEnd('"').ToUpper());


                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteInfo("+++ERROR GETTING PROCESS OWNER (1) " + ex.Message);
            }
            return l;
        }
    }
}
