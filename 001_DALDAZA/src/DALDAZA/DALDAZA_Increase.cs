using System;

namespace DALDAZA
{
    /// <summary>
    /// A coupon that adds Time minutes to a user's limit. IncreaseXMLFile.TestCode removes it after
    /// one use.
    /// </summary>
    public class Increase
    {
        /// <summary>
        /// Coupon code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Time of use in minutes
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// Expire date of code
        /// </summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// description - so it is easier to delete and increase since
        /// it can belog to eg several computers
        /// </summary>
        public string Description { get; set; }

        public bool WasPrinted { get; set; }

        public Increase(string code, int time, DateTime expireDate,
            string description, bool wasPrinted)
        {
            // Codes are kept upper-case because lookups compare exactly. code must not be null.
            Code = code.ToUpper();
            Time = time;
            ExpireDate = expireDate;
            Description = description;
            WasPrinted = wasPrinted;
        }

        public Increase()
        {
            RandomString randomString = new RandomString();
            Code = randomString.GetString(Constans.CodeLength);
            Time = 30; //in minutes

            // The default expiry is the date part of DateTime.MaxValue, 9999-12-31, so a generated
            // coupon does not expire in practice.
            DateTime dateTime24 = DateTime.MaxValue;
            ExpireDate = dateTime24.Date;
            Description = "";
            WasPrinted = false;
        }
    }
}
