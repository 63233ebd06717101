/*
 * Loads and saves the single License in crossroad.bin beside the executing assembly, or at a given
 * path. Each XML attribute passes through Rijndael.EncryptSimple, and the whole serialized text
 * passes through it once more before writing; reading undoes both layers with DecryptSimple. On
 * read, the installation date stored in the file is replaced by the one kept in the registry,
 * which GetRealInstallationDate seeds on first use. SaveXMLToFile writes the computed IsActivated,
 * while SaveXMLToFileNoCheckActivation writes a flag the caller gives.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Data.SqlTypes;
using System.ComponentModel;
using System.Timers;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Management;
using System.Globalization;


namespace DALDAZA
{
    public class LicenseXMLFile
    {
        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        public string ConfigurationFileName
        {
            get { return configurationFileName; }
        }
        /// <summary>
        /// License read from the configuration file.
        /// </summary>
        private License license;
        /// <summary>
        /// License read from the configuration file.
        /// </summary>
        public License License
        {
            get { return license; }
            set { license = value; }
        }
        /// <summary>
        /// Path to configuarion file. e.g.: Open(@"crossroad.mcs");
        /// </summary>
        private string configurationFileName = "";

        /// <summary>
        /// Ctor, For windows auto path to configuarion file.
        /// </summary>
        public LicenseXMLFile()
        {

            string pathname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            configurationFileName = Path.Combine(pathname, "crossroad.bin");
            ReadXMLFromFile();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="path">Path to configuarion file</param>
        public LicenseXMLFile(string path)
        {
            // Uses the given path as it stands and reads it at once, creating the file if it is
            // missing.
            configurationFileName = path;
            ReadXMLFromFile();
        }

        /// <summary>
        /// Reads the configuration File.
        /// </summary>
        public void ReadXMLFromFile()
        {
            // A default License is put in place first, so it stays in effect when the file is
            // missing, cannot be decrypted or holds no License element.
            license = new License();
            if (File.Exists(configurationFileName) == false)
            {
                // A missing file is created from that default; a failure to write it is ignored.
                try
                {
                    SaveXMLToFile();
                }
                catch { };
                return;
            }

            try
            {
                StreamReader sr = new StreamReader(configurationFileName);
                string p = sr.ReadToEnd();
                sr.Close();
                p = Rijndael.DecryptSimple(p);
                // The decrypted text is turned back into UTF-16 bytes, matching the encoding
                // declared when SaveXMLToFile built the document.
                MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(p));
                XmlTextReader reader = new XmlTextReader(ms);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    XmlNodeType nType = reader.NodeType;
                    if (nType == XmlNodeType.Element && reader.Name == "License")
                    {
                        DateTime parsedInstallationDate;
                        // A date that does not parse as yyyy-MM-dd falls back to today; the
                        // installation date is overwritten a few lines below anyway.
                        if (!DateTime.TryParseExact((Rijndael.DecryptSimple(reader.GetAttribute("InstallationDate"))), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedInstallationDate))
                        {
                            parsedInstallationDate = DateTime.Today;
                        }

                        DateTime parsedActivationDate;
                        if (!DateTime.TryParseExact((Rijndael.DecryptSimple(reader.GetAttribute("ActivationDate"))), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedActivationDate))
                        {
                            parsedActivationDate = DateTime.Today;
                        }

                        // bool.Parse, the decrypt calls or the registry read may throw, and the
                        // catch below then keeps whatever license was set so far. When several
                        // License elements exist, the last one wins.
                        License license2 = new License(
                            Rijndael.DecryptSimple(reader.GetAttribute("LicenseCode")).ToUpper(),
                            Rijndael.DecryptSimple(reader.GetAttribute("ComputerID")).ToUpper(),
                            Rijndael.DecryptSimple(reader.GetAttribute("EMail")).ToUpper(),
                            parsedInstallationDate,
                            parsedActivationDate,
                            bool.Parse(Rijndael.DecryptSimple(reader.GetAttribute("IsActivated"))));

                        // installation date is taken from the registry copy
                        license2.InstallationDate = GetRealInstallationDate();
                        license = license2;
                    }
                }
                reader.Close();
                ms.Close();
            }
            catch (Exception e)
            {
                // Failures are only logged through Debug.WriteInfo, which writes nothing unless
                // debugging is on.
                Debug.WriteInfo("+Nie można odszyfrować pliku licencji: " + e.Message);
            }


        }

        /// <summary>
        /// Saves configuration to File.
        /// </summary>
        public void SaveXMLToFile()
        {
            // The document is built in memory first, so the whole text can pass through
            // EncryptSimple before it reaches disk.
            MemoryStream ms = new MemoryStream();
            XmlTextWriter wr = new XmlTextWriter(ms, System.Text.Encoding.Unicode);

            wr.WriteStartDocument();
            wr.WriteStartElement("Data");
            wr.WriteStartElement("License");
            wr.WriteStartAttribute("LicenseCode");
            wr.WriteString(Rijndael.EncryptSimple(license.LicenseCode.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("ComputerID");
            wr.WriteString(Rijndael.EncryptSimple(license.ComputerID.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("EMail");
            wr.WriteString(Rijndael.EncryptSimple(license.EMail.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("InstallationDate");
            wr.WriteString(Rijndael.EncryptSimple(license.InstallationDate.ToString("yyyy-MM-dd")));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("ActivationDate");
            wr.WriteString(Rijndael.EncryptSimple(license.ActivationDate.ToString("yyyy-MM-dd")));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("IsActivated");
            // This reads the IsActivated getter, so a license whose flag is set but whose computer
            // or code check fails is saved as not activated.
            wr.WriteString(Rijndael.EncryptSimple(license.IsActivated.ToString()));
            wr.WriteEndAttribute();
            wr.WriteEndElement();
            wr.WriteEndElement();
            wr.WriteEndDocument();
            wr.Flush();
            wr.Close();

            string sIns = System.Text.Encoding.Unicode.GetString(ms.ToArray());
            sIns = Rijndael.EncryptSimple(sIns);
            // Overwrites the file; a StreamWriter opened with only a path writes UTF-8.
            StreamWriter xmls = new StreamWriter(configurationFileName);
            xmls.Write(sIns);
            xmls.Flush();
            xmls.Close();
        }

        /// <summary>
        /// Gets the installation date stored in the registry,
        /// writing today's date there when it is missing.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetRealInstallationDate()
        {
            // Works under HKEY_LOCAL_MACHINE; creating the key there needs write access to that
            // hive, and any exception passes to the caller.
            Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey root = reg.OpenSubKey("Software\\AllaTix\\ReaInsMed");

            // On first run the key is created and today's date is stored through EncryptSimple, so
            // later reads return that same day.
            if (root == null)
            {
                root = reg.CreateSubKey("Software\\AllaTix\\ReaInsMed");
                root.SetValue("ReaInsDat", Rijndael.EncryptSimple(DateTime.Today.ToString("yyyy-MM-dd")));
            }

            Object installDateO = root.GetValue("ReaInsDat");

            string installDateS = "";
            if (installDateO != null)
            {
                installDateS = Rijndael.DecryptSimple(installDateO.ToString());
            }
            else
            {
                // When the key exists but the value does not, the date is set 360 days back, which
                // puts FullVersion well past its 31-day window.
                installDateS = DateTime.Today.AddDays(-360).ToString("yyyy-MM-dd");
            }

            DateTime parsedInstallationDate;
            // A value that does not decrypt to yyyy-MM-dd text is treated as installed today.
            if (!DateTime.TryParseExact((installDateS), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedInstallationDate))
            {
                parsedInstallationDate = DateTime.Today;
            }
            return parsedInstallationDate;
            
        }

        /// <summary>
        /// Saves configuration to File.
        /// </summary>
        /// <param name="markAsActivated">Activation flag to write</param>
        public void SaveXMLToFileNoCheckActivation(bool markAsActivated)
        {
            // Same layout and two-layer encryption as SaveXMLToFile; only the IsActivated
            // attribute differs and takes markAsActivated instead of the computed property.
            MemoryStream ms = new MemoryStream();
            XmlTextWriter wr = new XmlTextWriter(ms, System.Text.Encoding.Unicode);

            wr.WriteStartDocument();
            wr.WriteStartElement("Data");
            wr.WriteStartElement("License");
            wr.WriteStartAttribute("LicenseCode");
            wr.WriteString(Rijndael.EncryptSimple(license.LicenseCode.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("ComputerID");
            wr.WriteString(Rijndael.EncryptSimple(license.ComputerID.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("EMail");
            wr.WriteString(Rijndael.EncryptSimple(license.EMail.ToUpper()));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("InstallationDate");
            wr.WriteString(Rijndael.EncryptSimple(license.InstallationDate.ToString("yyyy-MM-dd")));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("ActivationDate");
            wr.WriteString(Rijndael.EncryptSimple(license.ActivationDate.ToString("yyyy-MM-dd")));
            wr.WriteEndAttribute();
            wr.WriteStartAttribute("IsActivated");
            // The caller's flag is written as given, so the stored flag can be true even while the
            // checks in License.IsActivated would not yet pass.
            wr.WriteString(Rijndael.EncryptSimple(markAsActivated.ToString()));
            wr.WriteEndAttribute();
            wr.WriteEndElement();
            wr.WriteEndElement();
            wr.WriteEndDocument();
            wr.Flush();
            wr.Close();

            string sIns = System.Text.Encoding.Unicode.GetString(ms.ToArray());
            sIns = Rijndael.EncryptSimple(sIns);
            StreamWriter xmls = new StreamWriter(configurationFileName);
            xmls.Write(sIns);
            xmls.Flush();
            xmls.Close();
        }

    }
}
