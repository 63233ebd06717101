/*
 * Drives LimitCounter through AddTime steps of one timer interval, using data files cleared before
 * each test. The test user is logged on through Machine in the constructor and logged off in
 * Dispose. Each test writes the limits or hours it needs, counts, and then checks the used minutes
 * recorded in the day limits and whether the user is still logged on. A logoff is checked through
 * Machine.WaitFor rather than at once. Tests that change a static Constans value or the install
 * date restore it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DALDAZA;
using Xunit;

namespace ChildGuardian.Tests
{
    /// <summary>
    /// The service's count, as its timer runs it: LimitCounter.AddTime with the timer's interval.
    /// </summary>
    public class CountingTests : IDisposable
    {
        /// <summary>
        /// Seconds per step, matching Constans.TimerInterval of 60000 ms; in the asserts each
        /// AddTime adds one used minute.
        /// </summary>
        private const int Interval = 60;

        public CountingTests()
        {
            Machine.CleanDataFiles();
            Machine.LogOn("kasia");
        }

        public void Dispose()
        {
            Machine.LogOff("kasia");
        }

        /// <summary>
        /// New file objects are built on each call, so an assert sees what the counter saved rather
        /// than a copy held in memory.
        /// </summary>
        private static DayLimit DayOf(string userName)
        {
            return new DayLimitsXMLFile(new LimitsXMLFile()).GetDayLimitForUser(userName);
        }

        [Fact]
        public void UsedUpTimeLogsOffAfterGracePeriod()
        {
            // Limit of one minute. After the first step the user is still logged on; the second
            // step brings the count to 120 seconds, which equals Constans.GracePeriod, and the
            // test expects logoff only then.
            Machine.WriteLimit("kasia", 1);
            LimitCounter counter = new LimitCounter();

            counter.AddTime(Interval);
            Assert.Equal(1, DayOf("KASIA").LimitUsedMinutes);
            Assert.True(Machine.IsLoggedOn("kasia"));

            counter.AddTime(Interval);
            Assert.Equal(2, DayOf("KASIA").LimitUsedMinutes);
            Assert.True(Machine.WaitFor(() => !Machine.IsLoggedOn("kasia")));
        }

        [Fact]
        public void WithoutLicenceLogoffIsCancelled()
        {
            new LicenseXMLFile();
            // The install date is set 32 days back and no licence is saved; three minutes are
            // counted against a one-minute limit, yet the user is expected to stay logged on.
            object previous = Machine.SetInstallDate(Rijndael.EncryptSimple(DateTime.Today.AddDays(-32).ToString("yyyy-MM-dd")));
            try
            {
                Machine.WriteLimit("kasia", 1);
                LimitCounter counter = new LimitCounter();
                for (int i = 0; i < 3; i++)
                {
                    counter.AddTime(Interval);
                }
                Assert.Equal(3, DayOf("KASIA").LimitUsedMinutes);
                Assert.True(Machine.IsLoggedOn("kasia"));
            }
            finally
            {
                // The previous install date is put back so that later tests see the machine as it
                // was.
                Machine.SetInstallDate(previous);
            }
        }

        [Fact]
        public void LoggedOnUserTestFindsOnlyTheConsoleUser()
        {
            // Constans.UserTest is static; finally restores ComputerSystem, and since parallel
            // runs are off, no other test sees the change meanwhile.
            Constans.UserTest = Constans.UserTestType.LoggedOnUser;
            try
            {
                Assert.Equal(new[] { "KASIA" }, LocalComputer.GetActiveUsers());
            }
            finally
            {
                Constans.UserTest = Constans.UserTestType.ComputerSystem;
            }
        }

        [Fact]
        public void UserWithoutLimitIsNotCountedNorLoggedOff()
        {
            // Only another user has a limit, so the logged-on user is expected to get no day
            // record and to stay logged on after three minutes.
            Machine.WriteLimit("ola", 1);
            LimitCounter counter = new LimitCounter();
            for (int i = 0; i < 3; i++)
            {
                counter.AddTime(Interval);
            }
            Assert.Null(DayOf("KASIA"));
            Assert.True(Machine.IsLoggedOn("kasia"));
        }

        private static void WriteHours(string userName, char thisHour)
        {
            // Builds 24 '1's and puts thisHour at the current hour's index; at 14:xx, index 14
            // holds thisHour. If the hour changes before counting, a different index is checked.
            string hours = new string('1', 24).Remove(DateTime.Now.Hour, 1).Insert(DateTime.Now.Hour, thisHour.ToString());
            XmlTextWriter wr = new XmlTextWriter(Path.Combine(Machine.Dir, "dayhour.xml"), System.Text.Encoding.Unicode);
            wr.WriteStartElement("Data");
            wr.WriteStartElement("DayHour");
            wr.WriteAttributeString("UserName", Rijndael.EncryptSimple(userName));
            // Attribute names are the three-letter DayOfWeek prefixes that DayHourXMLFile reads,
            // and each day gets the same string, so the result does not depend on the weekday.
            foreach (string day in new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" })
            {
                wr.WriteAttributeString(day, Rijndael.EncryptSimple(hours));
            }
            wr.WriteEndElement();
            wr.WriteEndElement();
            wr.Close();
        }

        [Fact]
        public void HourNotAllowedLogsOffAndAllowedHourDoesNot()
        {
            // A 60-minute limit keeps the daily limit from causing the logoff, so only the hour
            // rule can.
            Machine.WriteLimit("kasia", 60);
            WriteHours("kasia", '1');
            new LimitCounter().AddTime(Interval);
            Assert.True(Machine.IsLoggedOn("kasia"));

            WriteHours("kasia", '0');
            new LimitCounter().AddTime(Interval);
            Assert.True(Machine.WaitFor(() => !Machine.IsLoggedOn("kasia")));
        }

        [Fact]
        public void NewDayWritesFinishedDayToSummary()
        {
            Machine.WriteLimit("kasia", 60);
            DateTime yesterday = DateTime.Today.AddDays(-1);
            DayLimitsXMLFile days = new DayLimitsXMLFile(new LimitsXMLFile());
            // Yesterday's open record shows 60 allowed, 65 used and 10 from coupons; the summary
            // row is expected to show 66 used, one more minute than before.
            days.dayLimitList.Add(new DayLimit("KASIA", 60 * 60, 65 * 60, 10 * 60, yesterday, ""));
            days.SaveXMLToFile();
            SummaryXMLFile summaries = new SummaryXMLFile();
            // An older summary row checks that the finished day is appended after the existing
            // rows, not written over them.
            summaries.summaryList.Add(new Summary("KASIA", 60 * 60, 50 * 60, 0, yesterday.AddDays(-1)));
            summaries.SaveXMLToFile();

            new LimitCounter().AddTime(Interval);

            Summary[] read = new SummaryXMLFile().summaryList.ToArray();
            Assert.Equal(new[] { yesterday.AddDays(-1), yesterday }, read.Select(s => s.LimitUsedDate));
            Assert.Equal(new[] { "KASIA", "60", "66", "10" }, new[] { read[1].UserName, (read[1].LimitPerDay / 60).ToString(), (read[1].LimitUsed / 60).ToString(), (read[1].LimitIncrease / 60).ToString() });
            DayLimit today = DayOf("KASIA");
            Assert.Equal(DateTime.Today, today.LimitUsedDate.Date);
            Assert.Equal(0, today.LimitUsedMinutes);
            Assert.Equal(4, today.LimitIncreaseMinutes);
        }

        [Fact]
        public void SettingsAreReadAndMissingFileKeepsDefaults()
        {
            // With no settings.xml, building the counter is expected to leave the Constans
            // defaults.
            new LimitCounter();
            Assert.Equal(Constans.CommunicationType.NamedPipes, Constans.Communicator);
            Assert.Equal("", Constans.Password);

            // After a prepared settings.xml is copied beside the assembly, a new counter is
            // expected to load its values into the static Constans fields.
            File.Copy(Path.Combine(Machine.Dir, "..", "..", "..", "stubs", "settings.xml"), Path.Combine(Machine.Dir, "settings.xml"));
            new LimitCounter();
            Assert.Equal(Constans.CommunicationType.FILE, Constans.Communicator);
            Assert.Equal("rodzic", Constans.Password);
        }
    }
}
