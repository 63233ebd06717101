using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace DALDAZA
{
    /// <summary>
    /// Settings of the service and the tools (settings.xml).
    /// </summary>
    public class SettingsXMLFile
    {
        /// <summary>
        /// Path to configuarion file.
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public SettingsXMLFile()
        {
            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "settings.xml");
            ReadXMLFromFile2();
        }

        /// <summary>
        /// Reads the settings into Constans; a missing file or value leaves the default.
        /// </summary>
        public void ReadXMLFromFile2()
        {
            // A missing file keeps every value already in Constans.
            if (File.Exists(configurationFileName) == false)
            {
                return;
            }

            XmlTextReader reader = new XmlTextReader(configurationFileName);
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Settings")
                    {
                        string communicator = reader.GetAttribute("Communicator");
                        // An absent attribute keeps the current value, so a reread never resets it
                        // to the default.
                        if (communicator != null)
                        {
                            // Enum.Parse is case-sensitive and throws on any name other than
                            // NamedPipes or FILE. The exception leaves this method after finally
                            // closes the reader.
                            Constans.Communicator = (Constans.CommunicationType)Enum.Parse(typeof(Constans.CommunicationType), Rijndael.DecryptSimple(communicator));
                        }
                        string password = reader.GetAttribute("Password");
                        if (password != null)
                        {
                            // The decrypted password is kept as plain text in Constans.
                            Constans.Password = Rijndael.DecryptSimple(password);
                        }
                    }
                }
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
