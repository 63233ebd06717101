/*
 * Describes one user's daily time allowance, with every value stored in seconds: a default
 * LimitPerDay, optional overrides for each weekday, the time used with its date, and extra time
 * from coupons. Each stored field has a Seconds property that passes the value through and a
 * Minutes property that converts by 60. GetLimitForToday picks the current weekday's override when
 * it is positive and falls back to LimitPerDay otherwise. WriteToLog records all values, in
 * minutes, in the application event log.
 */
using System;
using System.Diagnostics;

namespace DALDAZA
{
    /// <summary>
    /// One time time of use
    /// </summary>
    public class Limit
    {
        /// <summary>
        /// User Name, for which Limit has been entered 
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Limit for one day, in seconds
        /// </summary>
        public int LimitPerDay { get; set; }

        /// <summary>
        /// Limit used, in seconds
        /// </summary>
        public int LimitUsed { get; set; }

        /// <summary>
        /// Limit increase, in seconds
        /// </summary>
        public int LimitIncrease { get; set; }

        /// <summary>
        /// Date of limit used
        /// </summary>
        public DateTime LimitUsedDate { get; set; }

        /// <summary>
        /// Description, just for information
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Weekday overrides in seconds; zero or a negative value means that day uses LimitPerDay.
        /// </summary>
        public int Mon { get; set; }
        public int Tue { get; set; }
        public int Wed { get; set; }
        public int Thu { get; set; }
        public int Fri { get; set; }
        public int Sat { get; set; }
        public int Sun { get; set; }

        /// <summary>
        /// Same value as LimitPerDay, named for its unit.
        /// </summary>
        public int LimitPerDaySeconds
        {
            get
            {
                return LimitPerDay;
            }
            set
            {
                LimitPerDay = value;
            }
        }

        /// <summary>
        /// Integer division drops leftover seconds: 150 seconds reads as 2 minutes, and writing 2
        /// back stores 120, so a round trip through minutes can lose up to 59 seconds.
        /// </summary>
        public int LimitPerDayMinutes
        {
            get
            {
                return LimitPerDay / 60;
            }
            set
            {
                LimitPerDay = value * 60;
            }
        }

        public int LimitUsedSeconds
        {
            get
            {
                return LimitUsed;
            }
            set
            {
                LimitUsed = value;
            }
        }

        /// <summary>
        /// Reads truncate here as well: 119 seconds used shows as 1 minute.
        /// </summary>
        public int LimitUsedMinutes
        {
            get
            {
                return LimitUsed / 60;
            }
            set
            {
                LimitUsed = value * 60;
            }
        }

        /// <summary>
        /// LimitIncrease is kept apart from LimitPerDay, so coupon time stays separate from the
        /// configured allowance.
        /// </summary>
        public int LimitIncreaseSeconds
        {
            get
            {
                return LimitIncrease;
            }
            set
            {
                LimitIncrease = value;
            }
        }

        /// <summary>
        /// A 30-minute coupon redeemed by TestCode adds 1800 seconds, which reads back here as 30.
        /// </summary>
        public int LimitIncreaseMinutes
        {
            get
            {
                return LimitIncrease / 60;
            }
            set
            {
                LimitIncrease = value * 60;
            }
        }

        public int MonSeconds
        {
            get
            {
                return Mon;
            }
            set
            {
                Mon = value;
            }
        }

        /// <summary>
        /// Setting 90 minutes stores 5400 seconds in Mon, which then replaces LimitPerDay on
        /// Mondays.
        /// </summary>
        public int MonMinutes
        {
            get
            {
                return Mon / 60;
            }
            set
            {
                Mon = value * 60;
            }
        }

        public int TueSeconds
        {
            get
            {
                return Tue;
            }
            set
            {
                Tue = value;
            }
        }

        public int TueMinutes
        {
            get
            {
                return Tue / 60;
            }
            set
            {
                Tue = value * 60;
            }
        }

        public int WedSeconds
        {
            get
            {
                return Wed;
            }
            set
            {
                Wed = value;
            }
        }

        public int WedMinutes
        {
            get
            {
                return Wed / 60;
            }
            set
            {
                Wed = value * 60;
            }
        }

        public int ThuSeconds
        {
            get
            {
                return Thu;
            }
            set
            {
                Thu = value;
            }
        }

        public int ThuMinutes
        {
            get
            {
                return Thu / 60;
            }
            set
            {
                Thu = value * 60;
            }
        }

        public int FriSeconds
        {
            get
            {
                return Fri;
            }
            set
            {
                Fri = value;
            }
        }

        public int FriMinutes
        {
            get
            {
                return Fri / 60;
            }
            set
            {
                Fri = value * 60;
            }
        }

        public int SatSeconds
        {
            get
            {
                return Sat;
            }
            set
            {
                Sat = value;
            }
        }

        public int SatMinutes
        {
            get
            {
                return Sat / 60;
            }
            set
            {
                Sat = value * 60;
            }
        }

        public int SunSeconds
        {
            get
            {
                return Sun;
            }
            set
            {
                Sun = value;
            }
        }

        /// <summary>
        /// DayOfWeek.Sunday always maps to Sun, whichever day a locale starts the week on.
        /// </summary>
        public int SunMinutes
        {
            get
            {
                return Sun / 60;
            }
            set
            {
                Sun = value * 60;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userName">UserName to attach Limit to</param>
        /// <param name="limitPerDay">Limit per day for user, in seconds</param>
        /// <param name="limitUsed">Limit used, in seconds</param>
        /// <param name="limitUsedDate">Limit used date, so if the limitList is older it is updated</param>
        /// <param name="description">Description</param>
        public Limit(string userName, int limitPerDay, int limitUsed, int limitIncrease, DateTime limitUsedDate, string description,
            int mon, int tue, int wed, int thu, int fri, int sat, int sun)
        {
            // Only UserName is changed, to upper case; a null userName throws, and the other
            // values are stored as given with no range checks.
            UserName = userName.ToUpper();
            LimitPerDay = limitPerDay;
            LimitUsed = limitUsed;
            // This class never resets LimitUsed when the date changes; LimitUsedDate is only
            // stored.
            LimitUsedDate = limitUsedDate;
            LimitIncrease = limitIncrease;
            Description = description;
            Mon = mon;
            Tue = tue;
            Wed = wed;
            Thu = thu;
            Fri = fri;
            Sat = sat;
            Sun = sun;
        }

        /// <summary>
        /// Gets limit for today, depending on the day of the week
        /// 
        /// </summary>
        /// <returns>Seconds</returns>
        public int GetLimitForToday()
        {
            // Uses the local date at the moment of the call, so the result can change across
            // midnight.
            DayOfWeek dow = DateTime.Today.DayOfWeek;
            // LimitPerDay is the fallback for every weekday whose override is not positive.
            int limit = LimitPerDay;
            // Each case replaces the default only when its own override is positive; no default
            // branch is needed because DayOfWeek has exactly seven values.
            switch (dow)
            {
                // With LimitPerDay 7200 and Mon 0, a Monday gives 7200; with Sat 10800, a Saturday
                // gives 10800.
                case DayOfWeek.Monday:
                    if (Mon > 0)
                    {
                        limit = Mon;
                    }
                    break;
                case DayOfWeek.Tuesday:
                    if (Tue > 0)
                    {
                        limit = Tue;
                    }
                    break;
                case DayOfWeek.Wednesday:
                    if (Wed > 0)
                    {
                        limit = Wed;
                    }
                    break;
                case DayOfWeek.Thursday:
                    if (Thu > 0)
                    {
                        limit = Thu;
                    }
                    break;
                case DayOfWeek.Friday:
                    if (Fri > 0)
                    {
                        limit = Fri;
                    }
                    break;
                case DayOfWeek.Saturday:
                    if (Sat > 0)
                    {
                        limit = Sat;
                    }
                    break;
                case DayOfWeek.Sunday:
                    if (Sun > 0)
                    {
                        limit = Sun;
                    }
                    break;
            }

            // In seconds, the same unit as the stored fields.
            return limit;
        }

        /// <summary>
        /// Writes one event-log entry tagged with the given action and lists every value in whole
        /// minutes, so leftover seconds are not shown.
        /// </summary>
        public void WriteToLog(AppLog.LogAction logAction)
        {
            DALDAZA.AppLog.WriteEventEntry("Zapis limitu dla użytkownika: " +
                UserName +
                ", limit na dzień: " +
                LimitPerDayMinutes.ToString() + 
                ", czas wykorzystany: " + 
                LimitUsedMinutes.ToString() + 
                ", czas z kuponów: " + 
                LimitIncreaseMinutes.ToString() +
                ", pn.: " + MonMinutes.ToString() +
                ", wt.: " + TueMinutes.ToString() +
                ", śr.: " + WedMinutes.ToString() +
                ", cz.: " + ThuMinutes.ToString() +
                ", pt.: " + FriMinutes.ToString() +
                ", sb.: " + SatMinutes.ToString() +
                ", nd.: " + SunMinutes.ToString(),
            EventLogEntryType.Information, logAction); 
        }
    }
}
