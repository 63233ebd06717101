using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

using Cassia;

namespace DALDAZA
{
    public class LimitCounter
    {
        private LimitsXMLFile limitsXMLFile;
        private IncreaseXMLFile increaseXMLFile;
        private DayLimitsXMLFile dayLimitsXMLFile;
        private LicenseXMLFile licenseXMLFile;
        private SettingsXMLFile settingsXMLFile;
        private DayHourXMLFile dayHourXMLFile;
        private GracePeriod gracePeriod;
        private bool serviceIsPaused;

        private DateTime PauseWritingConfigTimeStart = DateTime.MinValue;

        public LimitsXMLFile LimitsXMLFile
        {
            get { return limitsXMLFile; }
            set { limitsXMLFile = value; }
        }

        public IncreaseXMLFile IncreaseXMLFile
        {
            get { return increaseXMLFile; }
            set { increaseXMLFile = value; }
        }

        public DayLimitsXMLFile DayLimitsXMLFile
        {
            get { return dayLimitsXMLFile; }
            set { dayLimitsXMLFile = value; }
        }

        public DayHourXMLFile DayHourXMLFile
        {
            get { return dayHourXMLFile; }
            set { dayHourXMLFile = value; }
        }

        public GracePeriod GracePeriod
        {
            get { return gracePeriod; }
            set { gracePeriod = value; }
        }

        public bool ServiceIsPaused
        {
            get { return serviceIsPaused; }
            set { serviceIsPaused = value; }
        }

        public LimitCounter()
        {
            Debug.WriteInfo("***021");
            gracePeriod = new GracePeriod();
            Debug.WriteInfo("***022");
            settingsXMLFile = new SettingsXMLFile();
            Debug.WriteInfo("***023");
            licenseXMLFile = new LicenseXMLFile();
            Debug.WriteInfo("***024");
            limitsXMLFile = new LimitsXMLFile();
            Debug.WriteInfo("***025");
            increaseXMLFile = new IncreaseXMLFile();
            Debug.WriteInfo("***026");
            dayLimitsXMLFile = new DayLimitsXMLFile(limitsXMLFile);
            Debug.WriteInfo("***027");
            dayHourXMLFile = new DayHourXMLFile();
            Debug.WriteInfo("***028");
        }

        public void AddTime(int timeIncrement)
        {
            if (PauseWritingConfigTimeStart != DateTime.MinValue)
            {
                RereadConfigAndStartWritingConfig();
            }

            if (PauseWritingConfigTimeStart != DateTime.MinValue)
            {
                return;
            }

#if !DEBUG
            try
#endif
            {
                var configurationWasModified = false;
                bool anyModification = false;
                List<string> activeUsers = LocalComputer.GetActiveUsers();
                foreach (string r in activeUsers)
                {
                    //start grace period for user log on
                    GracePeriodUser gu = gracePeriod.PreviousUserNameList.Where(g => g.UserName.ToUpper() == r.ToUpper()).FirstOrDefault();
                    if (gu == null)
                    {
                        gu = new GracePeriodUser(r.ToUpper(), 0);
                        gracePeriod.PreviousUserNameList.Add(gu);
                        Debug.WriteInfo("+++Starting grace period for " + r);
                    }
                    gu.CumulatedTimeSec = Math.Min(GracePeriod.GracePeriodTimeSec, gu.CumulatedTimeSec + timeIncrement);
                    Debug.WriteInfo("++++Grace period for " + r + " updated to " + gu.CumulatedTimeSec.ToString());
                }
                foreach (string u in activeUsers)
                {
                    Debug.WriteInfo("+++AddTime for " + u.ToUpper());

                    anyModification = dayLimitsXMLFile.SaveTime(u.ToUpper(), timeIncrement); // save only for those users, who can shutdown their OS
                    if (anyModification)
                    {
                        CheckLogOutCondition(u.ToUpper());
                    }
                    configurationWasModified |= anyModification;
                }
                if (configurationWasModified)
                {
                    dayLimitsXMLFile.SaveXMLToFile();
                }
            }
#if !DEBUG     
            catch (Exception e)
            {
                Debug.WriteInfo("AddTime error: " + e.Message);
            }
#endif
        }

        private bool CheckLogOutCondition(string userName, ITerminalServicesSession session)
        {
            bool logout = dayLimitsXMLFile.CheckLogOutCondition(userName);
            if (!logout)
            {
                return logout;
            }
            if (gracePeriod.IsItGracePeriod(userName, (int)Constans.TimerInterval / 1000)) //ALWAYS SERVICE TIMER INTERVAL
            {
                logout = false;
                Debug.WriteInfo("+++++LogOff anulowane ze wzgledu na GracePeriod (" + Constans.GracePeriod + ")");
                AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu (wylogowanie anulowane z ze względu na Grace Period): " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
            }
            if (logout)
            {
                if (licenseXMLFile.License.FullVersion)
                {
                    Debug.WriteInfo("+++++LogOff wylogowanie użytkownika z powodu przekroczenia limitu czasowego");
                    AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu: " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
                    if (LocalComputer.GetOSVersion() == "WinXP")
                    {
                        Process.Start("shutdown.exe", "/s /f /t 20 /c \"Limit na komputer wyczerpany\"");
                    }
                    else
                    {
                        session.Logoff(false);
                    }
                }
                else
                {
                    logout = false;
                    Debug.WriteInfo("+++++LogOff anulowany z powodu braku licencji");
                    if (GracePeriod.LastDateTimeLogoffAppLog < DateTime.Now.AddMinutes(-30))
                    {
                        AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu (wylogowanie anulowane z powodu braku licencji: " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
                        GracePeriod.LastDateTimeLogoffAppLog = DateTime.Now;
                    }
                }
            }
            return logout;
        }


        private bool CheckLogOutCondition(string userName)
        {
            bool logoutCondition = dayLimitsXMLFile.CheckLogOutCondition(userName);
            bool hoursLogOutCondition = dayHourXMLFile.NeedLogout(userName);
            bool logout = hoursLogOutCondition || logoutCondition;
            if (!logout)
            {
                return logout;
            }
            if (logoutCondition && gracePeriod.IsItGracePeriod(userName, (int)Constans.TimerInterval / 1000)) //ALWAYS SERVICE TIMER INTERVAL
            {
                logout = false;
                Debug.WriteInfo("+++++LogOff canceled due to GracePeriod (" + Constans.GracePeriod + ")");
                AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu (wylogowanie anulowane z ze względu na Grace Period): " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
            }
            if (logout)
            {
                if (licenseXMLFile.License.FullVersion)
                {
                    if (logoutCondition)
                    {
                        Debug.WriteInfo("+++++LogOff wylogowanie użytkownika z powodu przekroczenia limitu czasowego");
                        AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu: " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
                    }
                    if (hoursLogOutCondition)
                    {
                        Debug.WriteInfo("+++++LogOff wylogowanie użytkownika z powodu niedozwolonej pory dnia");
                        AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia niedozwolonej pory dnia: " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
                    }
                    if (LocalComputer.GetOSVersion() == "WinXP")
                    {
                        Process.Start("shutdown.exe", "/s /f /t 20 /c \"Limit na komputer wyczerpany\"");
                    }
                    else
                    {
                        LogOut.LogOffUserFromLocalComputer(userName);
                    }
                }
                else
                {
                    logout = false;
                    Debug.WriteInfo("+++++LogOff anulowany z powodu braku licencji: " + (logoutCondition ? "Przekroczony limit " : "") + (hoursLogOutCondition ? "Niedozwolona pora dnia" : ""));
                    if (GracePeriod.LastDateTimeLogoffAppLog < DateTime.Now.AddMinutes(-30))
                    {
                        AppLog.WriteEventEntry("Użytkownik wylogowany z powodu przekroczenia limitu (wylogowanie anulowane z powodu braku licencji: " + userName, EventLogEntryType.Warning, AppLog.LogAction.Logout);
                        GracePeriod.LastDateTimeLogoffAppLog = DateTime.Now;
                    }
                }
            }
            return logout;
        }

        public string GetStatsForCurentUser(string username)
        {
            return GetStatsForCurrentUser_1(username);
        }

        public string GetStatsForCurrentUser_1(string username)
        {
            string result = "";
            try
            {
                Debug.WriteInfo("++++CurrentUser_1=" + username);
                result = dayLimitsXMLFile.GetTime(username.ToUpper());

            }
            catch (Exception e)
            {
                Debug.WriteInfo("GetStatsForCurrentUser_1 error: " + e.Message);
            }
            if (serviceIsPaused)
            {
                result += "|Naliczanie limitu wstrzymane";
            }
            else
            {
                result += "|Naliczanie działa";
            }
            return result;
        }


        public string GetStatsForCurrentUser_0()
        {


            string result = "";
            try
            {
                var manager = new TerminalServicesManager();
                using (ITerminalServer server = manager.GetLocalServer())
                {
                    server.Open();

                    foreach (ITerminalServicesSession session in server.GetSessions())
                    {
                        if (session.ConnectionState == ConnectionState.Active)
                        {
                            Debug.WriteInfo("++++CurrentUser_0=" + session.UserName.ToUpper());
                            result = dayLimitsXMLFile.GetTime(session.UserName.ToUpper());
                        }
                    }
                    server.Close();
                }

            }
            catch (Exception e)
            {
                Debug.WriteInfo("GetStatsForCurrentUser_0 error: " + e.Message);
            }
            if (serviceIsPaused)
            {
                result += "|Naliczanie limitu wstrzymane";
            }
            else
            {
                result += "|Naliczanie działa";
            }
            return result;
        }

        public void PauseWritingConfig()
        {
            PauseWritingConfigTimeStart = DateTime.Now;
            System.Threading.Thread.Sleep(500);
            SaveXML();
            Debug.WriteInfo("++++REREADCONFIG Nowy czas pauzy " + PauseWritingConfigTimeStart.ToString());
        }

        private void RereadConfigAndStartWritingConfig()
        {
            if (PauseWritingConfigTimeStart == DateTime.MinValue)
            {
                return;
            }
            if (PauseWritingConfigTimeStart.AddSeconds(5) < DateTime.Now)
            {
                Debug.WriteInfo("++++REREADCONFIG Pauza anulowana " + DateTime.Now.ToString());
                PauseWritingConfigTimeStart = DateTime.MinValue; //restart saving
                //read new file content
                settingsXMLFile.ReadXMLFromFile2();
                limitsXMLFile.ReadXMLFromFile();
                dayLimitsXMLFile.ReadXMLFromFile();
                increaseXMLFile.ReadXMLFromFile();
                dayHourXMLFile.ReadXMLFromFile();
            }
        }

        public void SaveXML()
        {
            increaseXMLFile.SaveXMLToFile();
            dayLimitsXMLFile.SaveXMLToFile();
            limitsXMLFile.SaveXMLToFile();
        }

        public void CleanData()
        {
            foreach (DayLimit dl in dayLimitsXMLFile.dayLimitList)
            {
                if (limitsXMLFile.limitList.Where(s => s.UserName.ToUpper() == dl.UserName.ToUpper()).FirstOrDefault() == null)
                {
                    dl.UserName = "";
                }
            }
            dayLimitsXMLFile.SaveXMLToFile();
            dayLimitsXMLFile.ReadXMLFromFile();
        }


        public string GetCurrentSessionUserName()
        {
            string result = "";
            var manager = new TerminalServicesManager();
            using (ITerminalServer server = manager.GetLocalServer())
            {
                server.Open();
                foreach (ITerminalServicesSession session in server.GetSessions())
                {
                    if (session.ConnectionState == ConnectionState.Active)
                    {
                        result = session.UserName.ToUpper();
                        break;
                    }
                }
                server.Close();
            }
            return result;
        }


    }

    public class DayLimitsXMLFile
    {
        private string configurationFileName = "";
        private LimitsXMLFile limitsXMLFile;
        public BindingList<DayLimit> dayLimitList;

        public string ConfigurationFileName
        {
            get { return configurationFileName; }
        }

        public string ConfigurationFileNameCopy
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(ConfigurationFileName), "daylimit.res");
            }
        }

        public DayLimitsXMLFile(LimitsXMLFile limitsXMLFile)
        {
            this.limitsXMLFile = limitsXMLFile;
            string directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(directory, "daylimit.xml");
            int tryCount = 3;
            while (tryCount > 0)
            {
                if (ReadXMLFromFile() == false) //corrupted xml file
                {
                    Debug.WriteInfo("Uszkodzony plik (podjąć próbę naprawy): " + configurationFileName + " podejrzenie Root Element Error");
                    System.Threading.Thread.Sleep(1000);
                    RescueFileFromCopy();
                    tryCount--;
                }
                else
                {
                    tryCount = -1;
                }
                if (tryCount == 0)
                {
                    Debug.WriteInfo("Usuwam uszkodzony plik: " + configurationFileName);
                    File.Delete(configurationFileName);
                    Debug.WriteInfo("!!! 3-krotnie uszkodzony plik: " + configurationFileName);
                    AppLog.WriteEventEntry("Uszkodzony plik konfiguracyjny: " + configurationFileName, EventLogEntryType.Error,AppLog.LogAction.Error);
                    ReadRecentDayLimitFromRegistry(); //try to read recent file, file was removed, must:  CODE not compatible with Windows 95, 98, Me
                }
            }
        }

        private void ReadRecentDayLimitFromRegistry()
        {
            Debug.WriteInfo("Attempt to repair file from reg");
            string limitXML = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Landalin\CGS", "RecentDayLimitContent", null);
            if (limitXML == null)
            {
                return;
            }
            XmlSerializer ser = new XmlSerializer(typeof(List<DayLimit>));
            List<DayLimit> readList = (List<DayLimit>)ser.Deserialize(new StringReader(limitXML));
            foreach (DayLimit s in readList)
            {
                DayLimit x = new DayLimit(s.UserName, s.LimitPerDay, s.LimitUsed, s.LimitIncrease, s.LimitUsedDate, s.Description);
                dayLimitList.Add(x);
                Debug.WriteInfo("Recovered " + x.UserName + " " + x.LimitUsedMinutes);
            }
        }

        public bool ReadXMLFromFile()
        {
            bool result = false;
            dayLimitList = new BindingList<DayLimit>();
            if (!File.Exists(configurationFileName))
            {
                return (true);
            }

            XmlTextReader reader = new XmlTextReader(configurationFileName);
            reader.XmlResolver = null;
#if !DEBUG
            try
#endif
            {
                while (reader.Read())
                {

                    // ---> Start processing depending on type.
                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.Name == "Limit")
                    {
                        DateTime limitUsedDate;
                        if(!DateTime.TryParseExact(Rijndael.DecryptSimple(reader.GetAttribute("LimitUsedDate")),"yyyy-MM-dd",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None,out limitUsedDate))
                        {
                            limitUsedDate =  DateTime.Today;
                        }
                        DayLimit dl = new DayLimit(Rijndael.DecryptSimple(reader.GetAttribute("UserName")).ToUpper(),
                            Int32.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitPerDay"))) * 60,
                            Int32.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitUsed"))) * 60,
                            Int32.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitIncrease"))) * 60,
                            limitUsedDate,
                            Rijndael.DecryptSimple(reader.GetAttribute("Description")));
                        if (limitsXMLFile.limitList.Where(x => x.UserName == dl.UserName).FirstOrDefault() != null) //only for users with limit
                        {
                            dayLimitList.Add(dl);
                        }
                    }
                }
                reader.Close();
                result = true;
            }
#if !DEBUG
            catch (Exception e)
            {
                Debug.WriteInfo("Uszkodzony plik (do usuniecia lub naprawy): " + configurationFileName + " " + e.Message);
            }
            finally
            {
                try
                {
                    reader.Close();
                }
                catch
                { }
            }
#endif
            return (result);
        }


        public void RescueFileFromCopy()
        {
            Debug.WriteInfo("Próba odzyskania pliku daylimits z kopii: " + configurationFileName + " kopia: " + ConfigurationFileNameCopy);
            try
            {
                File.Delete(ConfigurationFileName);
                File.Copy(ConfigurationFileNameCopy, ConfigurationFileName);
                Debug.WriteInfo("Odzyskanie pliku DayLimits powiodło się.");
            }
            catch (Exception e)
            {
                Debug.WriteInfo("Błąd podczas odzyskiwania uszkodzonego pliku daylimits: " + configurationFileName + " " + e.Message);
            }
        }

        public void CopyFileBeforeMod()
        {
            try
            {
                if (File.Exists(ConfigurationFileNameCopy))
                {
                    File.Delete(ConfigurationFileNameCopy);
                }
                File.Copy(configurationFileName, ConfigurationFileNameCopy);
            }
            catch (Exception e)
            {
                Debug.WriteInfo("Nie można utworzyć kopii daylimits: " + configurationFileName + " " + e.Message);
            }
        }

        public void SaveXMLToFile()
        {
            CopyFileBeforeMod();
            SaveRecentDayLimitToRegistry();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(configurationFileName, Encoding.Unicode);
            try
            {
                xmlTextWriter.WriteStartDocument();
                xmlTextWriter.WriteStartElement("Data");
                foreach (DayLimit l in dayLimitList)
                {
                    if (l.UserName != "" && limitsXMLFile.limitList.Where(x => x.UserName == l.UserName).FirstOrDefault() != null) //only for users with limit
                    {
                        xmlTextWriter.WriteStartElement("Limit");
                        xmlTextWriter.WriteStartAttribute("UserName");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple(l.UserName.ToUpper()));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteStartAttribute("LimitPerDay");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple((l.LimitPerDay / 60).ToString()));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteStartAttribute("LimitUsed");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple((l.LimitUsed / 60).ToString()));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteStartAttribute("LimitIncrease");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple((l.LimitIncrease / 60).ToString()));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteStartAttribute("LimitUsedDate");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple(l.LimitUsedDate.ToString("yyyy-MM-dd")));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteStartAttribute("Description");
                        xmlTextWriter.WriteString(Rijndael.EncryptSimple(l.Description));
                        xmlTextWriter.WriteEndAttribute();
                        xmlTextWriter.WriteEndElement();
                    }
                }
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteEndDocument();
                xmlTextWriter.Flush();
            }
            finally
            {
                xmlTextWriter.Close();
            }
        }

        private void SaveRecentDayLimitToRegistry()
        {
            List<DayLimit> list = new List<DayLimit>();
            foreach (DayLimit l in dayLimitList)
            {
                DayLimit x = new DayLimit(l.UserName, l.LimitPerDay, l.LimitUsed, l.LimitIncrease, l.LimitUsedDate, l.Description);
                list.Add(x);
            }
            var serializer = new XmlSerializer(list.GetType());
            var cleanXml = new StringWriter();
            serializer.Serialize(cleanXml, list);
            string limitListXML = cleanXml.ToString();
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Landalin\CGS", "RecentDayLimitContent", limitListXML, Microsoft.Win32.RegistryValueKind.String);
        }

        public bool CheckLogOutCondition(string userName)
        {
            DayLimit dayLimit = dayLimitList.Where(s => s.UserName.ToUpper() == userName.ToUpper()).FirstOrDefault();
            bool userIsOnTheLimitList = (dayLimit != null);
            bool logout = false;
            if (userIsOnTheLimitList)
            {
                logout = (dayLimit.LimitPerDay + dayLimit.LimitIncrease - dayLimit.LimitUsed) <= 0;
            }
            return logout;
        }

        public bool SaveTime(string userName, int timeIncrement)
        {
            DayLimit dayLimit = dayLimitList.Where(s => s.UserName.ToUpper() == userName.ToUpper()).FirstOrDefault();
            if (dayLimit == null)
            {
                dayLimit = InsertRecordForUser(userName);
            }
            bool userIsOnTheLimitList = (dayLimit != null);
            bool success = false;
            if (userIsOnTheLimitList)
            {
                dayLimit.LimitUsed += timeIncrement; //ALWAYS SERVICE TIMER INTERVAL   INCREASE OF ln+1-ln
                if (dayLimit.LimitUsedDate.ToString("yyyy-MM-dd") != DateTime.Now.AddHours(-Constans.NewDayStart).ToString("yyyy-MM-dd"))
                {
                    //new day or bilans of the day
                    BilansOfDay(ref dayLimit);
                    success = true;
                }
                success = true;
            }
            return success;
        }

        private bool BilansOfDay(ref DayLimit dayLimit)
        {
            SummaryXMLFile summaryXMLFile = new SummaryXMLFile();
            Summary sum = new Summary(dayLimit.UserName, dayLimit.LimitPerDay, dayLimit.LimitUsed, dayLimit.LimitIncrease, dayLimit.LimitUsedDate);
            summaryXMLFile.summaryList.Add(sum);
            summaryXMLFile.SaveXMLToFile();
            Debug.WriteInfo("++++Bilans dnia przed " + dayLimit.LimitIncreaseMinutes + "/" + dayLimit.LimitPerDayMinutes + "/" + dayLimit.LimitUsedMinutes + "/" + dayLimit.LimitUsedDate.ToString("yyyy-MM-dd"));
            AppLog.WriteEventEntry("Podsumowanie dnia: " + dayLimit.LimitUsedDate.ToString("yyyy-MM-dd")
                + ", użytkownik: " + dayLimit.UserName
                + ", domyślny limit (min): " + dayLimit.LimitPerDayMinutes
                + ", czas z kuponów (z tego dnia i niewykorzystany z poprzednich - min):" + dayLimit.LimitIncreaseMinutes
                + ", czas wykorzystany (min): " + dayLimit.LimitUsedMinutes, EventLogEntryType.Information, AppLog.LogAction.Summary);
            bool userIsOnTheLimitList = false;
            int limitIncrease = dayLimit.LimitIncrease;
            int exceededLimit = Math.Max(dayLimit.LimitUsed - dayLimit.LimitPerDay, 0);

            limitIncrease = Math.Max(dayLimit.LimitIncreaseSeconds - exceededLimit, 0);

            dayLimit.LimitUsed = 0;
            dayLimit.LimitIncrease = limitIncrease;
            dayLimit.LimitUsedDate = DateTime.Now.AddHours(-Constans.NewDayStart);
            Limit limit = limitsXMLFile.GetLimitForUser(dayLimit.UserName.ToUpper());
            if (limit != null) //only for users with limit //new day
            {
                dayLimit.LimitPerDay = limit.GetLimitForToday();
                userIsOnTheLimitList = true;
            }
            else
            {
                dayLimit.LimitPerDay = 0; //user has not limit
                userIsOnTheLimitList = false; // removed form gui config... it will be added if has limit (last else)
            }
            Debug.WriteInfo("++++Bilans dnia    po " + dayLimit.LimitIncreaseMinutes + "/" + dayLimit.LimitPerDayMinutes + "/" + dayLimit.LimitUsedMinutes + "/" + dayLimit.LimitUsedDate.ToString("yyyy-MM-dd"));
            return userIsOnTheLimitList;
        }

        private DayLimit InsertRecordForUser(string userName)
        {
            DayLimit dayLimit = null;
            Limit limit = limitsXMLFile.GetLimitForUser(userName.ToUpper());
            if (limit != null) //only for users with limit
            {
                dayLimit = new DayLimit(limit.UserName, limit.GetLimitForToday(), 0, 0, DateTime.Now.AddHours(-Constans.NewDayStart), limit.Description);
                dayLimitList.Add(dayLimit);
            }
            return dayLimit;
        }

        public string GetTime(string userName)
        {
            string result = "";
            DayLimit dayLimit = dayLimitList.Where(s => s.UserName.ToUpper() == userName.ToUpper()).FirstOrDefault();
            if (dayLimit == null)
            {
                dayLimit = InsertRecordForUser(userName);
            }
            if (dayLimit != null)
            {
                result = ((dayLimit.LimitPerDay + dayLimit.LimitIncrease) / 60).ToString();
                result = result + "|" + (dayLimit.LimitUsed / 60).ToString();
            }
            else
            {
                result = "-1" + "|" + "0"; //user has not any limits
            }
            return result;
        }

        public DayLimit GetDayLimitForUser(string userName)
        {
            DayLimit dayLimit = dayLimitList.Where(s => s.UserName.ToUpper() == userName.ToUpper()).FirstOrDefault();
            if (dayLimit != null)
            {
                return dayLimit;
            }
            return null;
        }




    }

    public class DayLimit
    {
        public string UserName
        {
            get;
            set;
        }

        public int LimitPerDay
        {
            get;
            set;
        }

        public int LimitUsed
        {
            get;
            set;
        }

        public int LimitIncrease
        {
            get;
            set;
        }

        public DateTime LimitUsedDate
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public int LimitPerDaySeconds
        {
            get
            {
                return LimitPerDay;
            }
            set
            {
                this.LimitPerDay = value;
            }
        }

        public int LimitPerDayMinutes
        {
            get
            {
                return LimitPerDay / 60;
            }
            set
            {
                this.LimitPerDay = value * 60;
            }
        }

        public int LimitUsedSeconds
        {
            get
            {
                return LimitUsed;
            }
            set
            {
                this.LimitUsed = value;
            }
        }

        public int LimitUsedMinutes
        {
            get
            {
                return LimitUsed / 60;
            }
            set
            {
                this.LimitUsed = value * 60;
            }
        }


        public int LimitIncreaseSeconds
        {
            get
            {
                return LimitIncrease;
            }
            set
            {
                this.LimitIncrease = value;
            }
        }

        public int LimitIncreaseMinutes
        {
            get
            {
                return LimitIncrease / 60;
            }
            set
            {
                this.LimitIncrease = value * 60;
            }
        }

        public DayLimit(string userName, int limitPerDay, int limitUsed, int limitIncrease, DateTime limitUsedDate, string description)
        {
            UserName = userName.ToUpper();
            LimitPerDay = limitPerDay;
            LimitUsed =limitUsed;
            LimitUsedDate = limitUsedDate;
            LimitIncrease = limitIncrease;
            Description = description;
        }

        public DayLimit()
        {
        }
    }
}
