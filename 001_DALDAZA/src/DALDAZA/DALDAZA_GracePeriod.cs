/*
 * Tracks cumulative time per user against a single grace allowance read from Constans.GracePeriod,
 * and answers whether a given user is still inside it. Users are looked up in
 * PreviousUserNameList, which this class only reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace DALDAZA
{
    public class GracePeriod
    {
        public List<GracePeriodUser> PreviousUserNameList = new List<GracePeriodUser>();

        /// <summary>
        /// Total time for grace period of one user, in seconds
        /// </summary>
        public int GracePeriodTimeSec
        {
            get { return Constans.GracePeriod; }
        }

        /// <summary>
        /// Starts one hour before the object was created.
        /// </summary>
        public DateTime LastDateTimeLogoffAppLog = DateTime.Now.AddHours(-1);
        public int UsedGracePeriodTime = 0;

        public bool IsItGracePeriod(string currenUserName, int timeToAdd)
        {
            // Takes the first entry whose name matches exactly, case included.
            GracePeriodUser gracePeriodUser = PreviousUserNameList.Where(g => g.UserName == currenUserName).FirstOrDefault();

            // A user absent from the list gets no grace at all.
            if (gracePeriodUser == null)
            {
                Debug.WriteInfo("WARNING!!! " + currenUserName + "not in graceperiolist!");
                return false;
            }
            else
            {
                Debug.WriteInfo(currenUserName + " found with cumulative time of " + gracePeriodUser.CumulatedTimeSec);

                // Strict comparison: with an allowance of 300 seconds, 299 cumulated seconds is
                // still grace and 300 is not.
                if (gracePeriodUser.CumulatedTimeSec < GracePeriodTimeSec)
                {
                    Debug.WriteInfo("We are in grace period");
                    return true;
                }
                else
                {
                    Debug.WriteInfo("We are OUT OF Grace Period");
                    return false;
                }
            }
        }

    }
}
