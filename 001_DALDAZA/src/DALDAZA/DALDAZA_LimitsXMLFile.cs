using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace DALDAZA
{
    /// <summary>
    /// SIngle time usage of computer.
    /// Class for handling xml file.
    /// </summary>
    public class LimitsXMLFile
    {
        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        public string ConfigurationFileName
        {
            get { return configurationFileName; }
        }


        /// <summary>
        /// BindingList containing objects of class Management type Program, handling XML.
        /// </summary>
        public BindingList<Limit> limitList;

        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public LimitsXMLFile()
        {
            Debug.WriteInfo("***024-100");
            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "limit.xml");
            Debug.WriteInfo("***024-200");
            ReadXMLFromFile();
            Debug.WriteInfo("***024-300");
        }

        /// <summary>
        /// Reads the configuration File.
        /// </summary>
        public void ReadXMLFromFile()
        {
            // The list is replaced before the existence check, so a missing file gives an empty
            // list.
            Debug.WriteInfo("***024-110");
            limitList = new BindingList<Limit>();
            Debug.WriteInfo("***024-120");
            if (File.Exists(configurationFileName) == false)
            {
                return;
            }

            Debug.WriteInfo("***024-130");

            XmlTextReader reader = new XmlTextReader(configurationFileName);
            // With no resolver, external entities and DTD references are not fetched.
            reader.XmlResolver = null;

            // The finally block closes the reader even when parsing throws. The exception still
            // propagates, and limitList keeps only the entries read before the failure.
            try
            {
                Debug.WriteInfo("***024-140");
                while (reader.Read())
                {
                    // Do some work here on the data.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Limit")
                    {

                        // Add to the bindinglist always uppercase userName
                        string userName = Rijndael.DecryptSimple(reader.GetAttribute("UserName")).ToUpper();
                        // The file stores minutes, which are converted to seconds here: 90 becomes
                        // 5400. These core fields have no fallback, so a bad value aborts the
                        // load.
                        int limitPerDay = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitPerDay"))) * 60;
                        int limitUsed = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitUsed"))) * 60;
                        int limitIncrease = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitIncrease"))) * 60;
                        Debug.WriteInfo("***024-141");
                        DateTime parsedLimitUsedDate;
                        if (!DateTime.TryParseExact((Rijndael.DecryptSimple(reader.GetAttribute("LimitUsedDate"))), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedLimitUsedDate))
                        {
                            // A date that fails to parse falls back to today.
                            parsedLimitUsedDate = DateTime.Today;
                        }

                        Debug.WriteInfo("***024-142");
                        string description = Rijndael.DecryptSimple(reader.GetAttribute("Description"));
                        Debug.WriteInfo("***024-150");
                        // The weekday attributes are optional. Any failure reading one leaves 0,
                        // which makes GetLimitForToday use LimitPerDay.
                        int mon = 0;
                        try
                        {
                            mon = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Mon"))) * 60;
                        }
                        catch { }

                        int tue = 0;
                        try
                        {
                            tue = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Tue"))) * 60;
                        }
                        catch { }

                        int wed = 0;
                        try
                        {
                            wed = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Wed"))) * 60;
                        }
                        catch { }

                        int thu = 0;
                        try
                        {
                            thu = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Thu"))) * 60;
                        }
                        catch { }

                        int fri = 0;
                        try
                        {
                            fri = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Fri"))) * 60;
                        }
                        catch { }

                        int sat = 0;
                        try
                        {
                            sat = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Sat"))) * 60;
                        }
                        catch { }

                        int sun = 0;
                        try
                        {
                            sun = int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Sun"))) * 60;
                        }
                        catch { }

                        Debug.WriteInfo("***024-160");
                        Limit limit = new Limit(userName, limitPerDay, limitUsed, limitIncrease, parsedLimitUsedDate,
                            description, mon, tue, wed, thu, fri, sat, sun);
                        Debug.WriteInfo("***024-170");
                        limitList.Add(limit);
                    }
                }

                Debug.WriteInfo("***024-180");
            }
            finally
            {
                reader.Close();
            }
            Debug.WriteInfo("***024-190");
        }

        /// <summary>
        /// Saves configuration to File.
        /// </summary>
        public void SaveXMLToFile()
        {
            // Rewrites the whole file in UTF-16 on every save.
            XmlTextWriter wr = new XmlTextWriter(configurationFileName, System.Text.Encoding.Unicode);

            try
            {
                wr.WriteStartDocument();
                wr.WriteStartElement("Data");

                foreach (Limit limit in limitList)
                {
                    //write only rows with UserName != ""
                    if (limit.UserName != "")
                    {
                        wr.WriteStartElement("Limit");
                        wr.WriteStartAttribute("UserName");
                        wr.WriteString(Rijndael.EncryptSimple(limit.UserName.ToUpper()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("LimitPerDay");
                        // Seconds are saved as whole minutes, so leftover seconds are lost on each
                        // save. A LimitUsed of 150 is saved as 2 and read back as 120.
                        wr.WriteString(Rijndael.EncryptSimple((limit.LimitPerDay / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("LimitUsed");
                        wr.WriteString(Rijndael.EncryptSimple((limit.LimitUsed / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("LimitIncrease");
                        wr.WriteString(Rijndael.EncryptSimple((limit.LimitIncrease / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("LimitUsedDate");
                        wr.WriteString(Rijndael.EncryptSimple(limit.LimitUsedDate.ToString("yyyy-MM-dd")));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Description");
                        wr.WriteString(Rijndael.EncryptSimple(limit.Description));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Mon");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Mon / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Tue");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Tue / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Wed");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Wed / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Thu");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Thu / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Fri");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Fri / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Sat");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Sat / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteStartAttribute("Sun");
                        wr.WriteString(Rijndael.EncryptSimple((limit.Sun / 60).ToString()));
                        wr.WriteEndAttribute();
                        wr.WriteEndElement();
                    }
                }

                wr.WriteEndElement();
                wr.WriteEndDocument();
                wr.Flush();
            }
            finally
            {
                wr.Close();
            }
        }

        /// <summary>
        /// Gets exact limit for userName or null if not exist
        /// </summary>
        /// <param name="userName">User name</param>
        /// <returns>Exact limit</returns>
        public Limit GetLimitForUser(string userName)
        {
            // Only the stored name is upper-cased, so userName must already be upper-case to
            // match.
            Limit limit =
                limitList.Where(s => s.UserName.ToUpper() == userName).FirstOrDefault();

            if (limit != null)
            {
                return limit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes one event log entry per limit, in list order.
        /// </summary>
        public void WriteToLog(AppLog.LogAction logAction)
        {
            foreach (Limit limit in limitList)
            {
                limit.WriteToLog(logAction);
            }
        }
    }
}
