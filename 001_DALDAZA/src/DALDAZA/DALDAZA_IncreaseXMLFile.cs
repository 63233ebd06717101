/*
 * Keeps the list of coupon codes that add extra time to a user's daily limit, loaded from and
 * saved to increase.xml beside the executing assembly. The constructor reads the file at once.
 * GenerateNewIncrease adds a fresh unique code to the in-memory list, and TestCode redeems one by
 * removing it and crediting its minutes to the user's DayLimit. Neither changes the file, so
 * SaveXMLToFile must be called to persist additions or redemptions. Every attribute is written
 * through Rijndael.EncryptSimple and read back through Rijndael.DecryptSimple.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;


namespace DALDAZA
{
    public class IncreaseXMLFile
    {
        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        public string ConfigurationFileName
        {
            get { return configurationFileName; }
        }
        /// <summary>
        /// BindingList containing objects of class Management type Increase.
        /// </summary>
        public BindingList<Increase> increaseList;

        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public IncreaseXMLFile()
        {

            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "increase.xml");
            ReadXMLFromFile();
        }

        /// <summary>
        /// Reads the configuration File.
        /// </summary>
        public void ReadXMLFromFile()
        {
            // A new list replaces the old one before the file check, so a missing file yields an
            // empty list and any list reference taken before a reload no longer follows the file.
            increaseList = new BindingList<Increase>();

            if (File.Exists(configurationFileName) == false)
            {
                return;
            }


            XmlTextReader reader = new XmlTextReader(configurationFileName);
            // Turns off resolution of external resources such as DTDs while reading.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                // Do some work here on the data.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Increase")
                {
                    DateTime parsedExpireDate;
                    // An unreadable or badly formatted expiry date falls back to today, which
                    // TestCode still accepts because it compares with >= today.
                    if (!DateTime.TryParseExact((Rijndael.DecryptSimple(reader.GetAttribute("ExpireDate"))), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedExpireDate))
                    {
                        parsedExpireDate = DateTime.Today;
                    }

                    // int.Parse and bool.Parse throw on bad attribute text, and the exception
                    // leaves this method; elements with any other name are skipped.
                    Increase increase = new Increase(
                        Rijndael.DecryptSimple(reader.GetAttribute("Code")).ToUpper(),
                        int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("Time"))),
                        parsedExpireDate,
                        Rijndael.DecryptSimple(reader.GetAttribute("Description")),
                        bool.Parse(Rijndael.DecryptSimple(reader.GetAttribute("WasPrinted"))));
                    increaseList.Add(increase);
                   
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Saves configuration to File.
        /// </summary>
        public void SaveXMLToFile()
        {
            // Overwrites the whole file in UTF-16, under a Data root with one Increase element per
            // list entry, in list order.
            XmlTextWriter wr = new XmlTextWriter(configurationFileName, System.Text.Encoding.Unicode);

            wr.WriteStartDocument();
            wr.WriteStartElement("Data");
            foreach (Increase increase in increaseList)
            {

                wr.WriteStartElement("Increase");
                wr.WriteStartAttribute("Code");
                wr.WriteString(Rijndael.EncryptSimple(increase.Code.ToUpper()));
                wr.WriteEndAttribute();
                wr.WriteStartAttribute("Time");
                wr.WriteString(Rijndael.EncryptSimple(increase.Time.ToString()));
                wr.WriteEndAttribute();
                wr.WriteStartAttribute("ExpireDate");
                // Only the date part is kept, in the same yyyy-MM-dd form that ReadXMLFromFile
                // parses.
                wr.WriteString(Rijndael.EncryptSimple(increase.ExpireDate.ToString("yyyy-MM-dd")));
                wr.WriteEndAttribute();
                wr.WriteStartAttribute("Description");
                wr.WriteString(Rijndael.EncryptSimple(increase.Description));
                wr.WriteEndAttribute();
                wr.WriteStartAttribute("WasPrinted");
                wr.WriteString(Rijndael.EncryptSimple(increase.WasPrinted.ToString()));
                wr.WriteEndAttribute();
                wr.WriteEndElement();

            }
            wr.WriteEndElement();
            wr.WriteEndDocument();
            wr.Flush();
            wr.Close();

        }

        /// <summary>
        /// Generates a new increase
        /// </summary>
        public Increase GenerateNewIncrease()
        {
            Increase ret = null;
            bool isUnique = false;
            // Draws new random codes until one differs, ignoring case, from every code already in
            // the list; each attempt builds a full Increase with the 30-minute default.
            while (!isUnique)
            {
                ret = new Increase();
                isUnique =

                increaseList.Where(s => s.Code.ToUpper() == ret.Code.ToUpper())
                .FirstOrDefault() == null;
            }
            // The new code is added only in memory.
            increaseList.Add(ret);
            return ret;
        }

        /// <summary>
        /// Gets increase for Code 
        /// </summary>
        public Increase GetIncreaseForCode(string code)
        {
            // Exact, case-sensitive match; returns null when nothing matches.
            Increase increase =
                increaseList.Where(i => i.Code == code).FirstOrDefault();

            if (increase != null)
            {
                return increase;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Test Code. If is in this list for this user, than increase limit
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal Increase TestCode(string userName, string message, LimitCounter limitCounter)
        {
            Debug.WriteInfo("++++Code proba zwiekszenia kodem " + message + " dla " + userName);

            // The entered message must equal a stored code exactly, case included.
            Increase increase =
                   increaseList.Where(i => i.Code == message).FirstOrDefault();


            DayLimit dayLimit = limitCounter.DayLimitsXMLFile.GetDayLimitForUser(userName);

            // A code that expires today is still accepted, because ExpireDate is compared as a
            // date against today.
            bool yes1 = increase != null && increase.ExpireDate >= DateTime.Today;
            bool yes2 = dayLimit != null;

            Debug.WriteInfo("Result Code " + yes1.ToString() + " user " + yes2.ToString());
            if (yes1 && yes2)
            {
                //one time only use
                increaseList.Remove(increase);

                // Time is in minutes and LimitIncrease is in seconds, so a 30-minute coupon adds
                // 1800. Removing the code above makes it usable only once.
                dayLimit.LimitIncrease += (increase.Time * 60);

                limitCounter.PauseWritingConfig();

                // Records the redemption, with user, code and minutes, in the application event
                // log under LogAction.EnterCode.
                DALDAZA.AppLog.WriteEventEntry("Wprowadzony kupon dla " +
                    dayLimit.UserName + ", CODE=" + increase.Code + ", TIME=" + increase.Time.ToString(),
                EventLogEntryType.Information, AppLog.LogAction.EnterCode);

                Debug.WriteInfo("++++Code zwiekszyl czas dla " + dayLimit.UserName + " o " + increase.Time.ToString());

                return increase;
            }
            else
            {
                // An unknown or expired code, or a user with no DayLimit, changes nothing.
                return null;
            }

        }

    }
}
