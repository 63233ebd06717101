/*
 * Holds one license record: code, computer identifier, e-mail, installation and activation dates,
 * and an activation flag. IsActivated is recomputed on each read from the stored flag, this
 * machine's code and the license code prefix. FullVersion grants full use when the license is
 * activated or was installed within the last 31 days.
 */
using System;
using System.ComponentModel;

namespace DALDAZA
{
    public class License
    {
        private bool isActivated;
        /// <summary>
        /// Licensed code
        /// </summary>
        public string LicenseCode { get; set; }

        /// <summary>
        /// Identifier of computer
        /// </summary>
        public string ComputerID { get; set; }

        /// <summary>
        /// Customer EMail 
        /// </summary>
        public string EMail { get; set; }

        /// <summary>
        /// Install Date
        /// </summary>
        public DateTime InstallationDate { get; set; }

        /// <summary>
        /// Activation Date
        /// </summary>
        public DateTime ActivationDate { get; set; }

        public bool IsActivated
        {
            get
            {
                // All three must hold: ComputerID equals this machine's code, the code starts with
                // CGS, and the stored flag is set. A null LicenseCode throws here.
                if (LocalComputer.GetComputerUniqueCode() == ComputerID &&
                    LicenseCode.StartsWith("CGS") &&
                    isActivated)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                isActivated = value;
            }
        }

        /// <summary>
        /// Returns the stored flag without the computer and code checks.
        /// </summary>
        public bool IsActivated_RAW
        {
            get
            {
                return isActivated;
            }
        }

        /// <summary>
        /// Gets FullVersion or Demo version.
        /// True gor full version
        /// </summary>
        public bool FullVersion
        {
            get
            {
                if (IsActivated)
                {
                    return true;
                }
                else
                {
                    // Installed 31 days ago gives Today.AddDays(-31) equal to InstallationDate, so
                    // it is still full; installed 32 days ago gives demo.
                    if (DateTime.Today.AddDays(-31) <= InstallationDate)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public License(string licenseCode, string computerID, string eMail, DateTime installationDate, DateTime activationDate, bool isActivated)
        {
            // Each string argument must be non-null, because ToUpper is called on it.
            LicenseCode = licenseCode.ToUpper();
            ComputerID = computerID.ToUpper();
            EMail = eMail.ToUpper();
            ActivationDate = activationDate;
            InstallationDate = installationDate;
            IsActivated = isActivated;

        }

        public License()
        {
            LicenseCode = "";
            // A fresh license is bound to this machine but has an empty code, so IsActivated stays
            // false and FullVersion holds only through the 31-day window.
            ComputerID = LocalComputer.GetComputerUniqueCode();
            EMail = "";
            InstallationDate = DateTime.Today;
            ActivationDate = DateTime.MinValue;
            IsActivated = false;
        }
    }
}
