using System;

namespace DALDAZA
{
    /// <summary>
    /// A finished day of a user
    /// </summary>
    public class Summary
    {
        /// <summary>
        /// User Name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Limit of the day, in seconds
        /// </summary>
        public int LimitPerDay { get; set; }

        /// <summary>
        /// Limit used, in seconds
        /// </summary>
        public int LimitUsed { get; set; }

        /// <summary>
        /// Time from coupons, in seconds
        /// </summary>
        public int LimitIncrease { get; set; }

        /// <summary>
        /// The day
        /// </summary>
        public DateTime LimitUsedDate { get; set; }

        public Summary(string userName, int limitPerDay, int limitUsed, int limitIncrease, DateTime limitUsedDate)
        {
            UserName = userName.ToUpper();
            LimitPerDay = limitPerDay;
            LimitUsed = limitUsed;
            LimitIncrease = limitIncrease;
            LimitUsedDate = limitUsedDate;
        }
    }
}
