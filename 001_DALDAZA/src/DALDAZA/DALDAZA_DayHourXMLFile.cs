using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;

namespace DALDAZA
{
    /// <summary>
    /// Allowed hours of the users (dayhour.xml).
    /// A record: UserName and Mon ... Sun, 24 characters each, '1' for an allowed hour, '0' for one that is not.
    /// </summary>
    public class DayHourXMLFile
    {
        /// <summary>
        /// Path to configuarion file.
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Hours of each user, upper case, indexed by DayOfWeek.
        /// </summary>
        private Dictionary<string, string[]> dayHourList;

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public DayHourXMLFile()
        {
            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "dayhour.xml");
            ReadXMLFromFile();
        }

        /// <summary>
        /// Reads the configuration File.
        /// </summary>
        public void ReadXMLFromFile()
        {
            // The list is rebuilt before the existence check, so a missing file leaves no records
            // and NeedLogout then returns false for every user.
            dayHourList = new Dictionary<string, string[]>();
            if (File.Exists(configurationFileName) == false)
            {
                return;
            }

            XmlTextReader reader = new XmlTextReader(configurationFileName);
            // No external DTDs or entities are fetched while the file is read.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "DayHour")
                    {
                        string[] hours = new string[7];
                        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                        {
                            // Attributes are named by the first three letters of the English day
                            // names (Sun, Mon, ...). The index follows DayOfWeek, so hours[0] is
                            // Sunday.
                            hours[(int)day] = Rijndael.DecryptSimple(reader.GetAttribute(day.ToString().Substring(0, 3)));
                        }
                        // Keys are upper case to match NeedLogout. A later record for the same
                        // user replaces an earlier one.
                        dayHourList[Rijndael.DecryptSimple(reader.GetAttribute("UserName")).ToUpper()] = hours;
                    }
                }
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// True when the user has a record and the current hour of today is not allowed
        /// </summary>
        public bool NeedLogout(string userName)
        {
            string[] hours;
            if (!dayHourList.TryGetValue(userName.ToUpper(), out hours))
            {
                return false;
            }
            // Uses local time. On Monday at 14:xx this reads hours[1][14]. A string shorter than
            // 24 characters throws here.
            return hours[(int)DateTime.Now.DayOfWeek][DateTime.Now.Hour] == '0';
        }
    }
}
