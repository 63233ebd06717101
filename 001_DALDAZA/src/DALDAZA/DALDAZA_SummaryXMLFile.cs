/*
 * Keeps the history of finished days as a bindable list of Summary records, filled from
 * summary.xml when the object is built and written back whole by SaveXMLToFile. Every attribute
 * passes through Rijndael.EncryptSimple on the way out and DecryptSimple on the way in. The three
 * limits are stored as whole minutes and held as seconds, and the date is stored as yyyy-MM-dd.
 * Callers add to summaryList and then call SaveXMLToFile, which replaces the file with exactly
 * what the list holds.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Reflection;

namespace DALDAZA
{
    /// <summary>
    /// History of the finished days (summary.xml).
    /// </summary>
    public class SummaryXMLFile
    {
        /// <summary>
        /// BindingList containing the finished days.
        /// </summary>
        public BindingList<Summary> summaryList;

        /// <summary>
        /// Path to configuarion file.
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public SummaryXMLFile()
        {
            // The path is taken from the assembly's folder, so the file is found next to the
            // program whatever the current directory is.
            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "summary.xml");
            ReadXMLFromFile();
        }

        /// <summary>
        /// Reads the configuration File.
        /// </summary>
        public void ReadXMLFromFile()
        {
            // The list is recreated before the existence check, so a missing file gives an empty
            // list rather than null, and calling this again drops any additions that were not
            // saved.
            summaryList = new BindingList<Summary>();
            if (File.Exists(configurationFileName) == false)
            {
                return;
            }

            XmlTextReader reader = new XmlTextReader(configurationFileName);
            // With no resolver, external entities and DTDs named in the file are not fetched.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Summary")
                    {
                        // Stored minutes become seconds, so a stored 66 becomes 3960. A value that
                        // int.Parse or ParseExact cannot read throws out of the constructor.
                        summaryList.Add(new Summary(
                            Rijndael.DecryptSimple(reader.GetAttribute("UserName")),
                            int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitPerDay"))) * 60,
                            int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitUsed"))) * 60,
                            int.Parse(Rijndael.DecryptSimple(reader.GetAttribute("LimitIncrease"))) * 60,
                            DateTime.ParseExact(Rijndael.DecryptSimple(reader.GetAttribute("LimitUsedDate")), "yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    }
                }
            }
            finally
            {
                // The finally block closes the file even when a record fails to parse.
                reader.Close();
            }
        }

        /// <summary>
        /// Saves configuration to File.
        /// </summary>
        public void SaveXMLToFile()
        {
            // The file is recreated and written in UTF-16, so records that were on disk but are
            // not in summaryList are lost.
            XmlTextWriter wr = new XmlTextWriter(configurationFileName, System.Text.Encoding.Unicode);
            wr.WriteStartDocument();
            wr.WriteStartElement("Data");
            foreach (Summary summary in summaryList)
            {
                wr.WriteStartElement("Summary");
                wr.WriteAttributeString("UserName", Rijndael.EncryptSimple(summary.UserName));
                // Integer division drops partial minutes: 3990 seconds are stored as 66, so a save
                // followed by a read loses 30 seconds.
                wr.WriteAttributeString("LimitPerDay", Rijndael.EncryptSimple((summary.LimitPerDay / 60).ToString()));
                wr.WriteAttributeString("LimitUsed", Rijndael.EncryptSimple((summary.LimitUsed / 60).ToString()));
                wr.WriteAttributeString("LimitIncrease", Rijndael.EncryptSimple((summary.LimitIncrease / 60).ToString()));
                // Only the date is kept; any time of day is dropped and comes back as midnight.
                wr.WriteAttributeString("LimitUsedDate", Rijndael.EncryptSimple(summary.LimitUsedDate.ToString("yyyy-MM-dd")));
                wr.WriteEndElement();
            }
            wr.WriteEndElement();
            wr.WriteEndDocument();
            wr.Flush();
            wr.Close();
        }
    }
}
