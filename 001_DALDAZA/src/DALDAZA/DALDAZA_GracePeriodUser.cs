namespace DALDAZA
{
    /// <summary>
    /// Time that a user has spent logged on within the grace period.
    /// </summary>
    public class GracePeriodUser
    {
        /// <summary>
        /// User name, upper case
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Time counted since log on, in seconds
        /// </summary>
        public int CumulatedTimeSec { get; set; }

        public GracePeriodUser(string userName, int cumulatedTimeSec)
        {
            UserName = userName;
            CumulatedTimeSec = cumulatedTimeSec;
        }
    }
}
