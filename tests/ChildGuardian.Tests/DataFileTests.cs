/*
 * Round-trips the limit, coupon and licence files through their writers and readers, and checks
 * that a damaged limit file makes the service's start fail. Each test starts from data files
 * cleared by Machine.CleanDataFiles. The assembly attribute turns off parallel runs for all test
 * classes, because they share the same data files and the static Constans and AppLog fields.
 */
using System;
using System.IO;
using System.Reflection;
using DALDAZA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChildGuardian.Tests
{
    public class DataFileTests
    {
        public DataFileTests()
        {
            Machine.CleanDataFiles();
        }

        [Fact]
        public void LimitsAreWrittenAndReadBack()
        {
            LimitsXMLFile limits = new LimitsXMLFile();
            // Values are given in seconds and read back as minutes (90 * 60 becomes 90). The name
            // is saved in lower case and looked up in upper case, and the description holds a
            // non-ASCII letter.
            limits.limitList.Add(new Limit("kasia", 90 * 60, 5 * 60, 30 * 60, new DateTime(2026, 12, 1), "Kasia ż", 0, 60 * 60, 0, 0, 0, 120 * 60, 0));
            limits.SaveXMLToFile();

            Limit limit = new LimitsXMLFile().GetLimitForUser("KASIA");
            Assert.Equal(new object[] { 90, 5, 30, "2026-12-01", "Kasia ż", 60, 120 },
                new object[] { limit.LimitPerDayMinutes, limit.LimitUsedMinutes, limit.LimitIncreaseMinutes, limit.LimitUsedDate.ToString("yyyy-MM-dd"), limit.Description, limit.TueMinutes, limit.SatMinutes });
        }

        [Fact]
        public void DamagedLimitFileFailsServiceStart()
        {
            File.WriteAllText(Path.Combine(Machine.Dir, "limit.xml"), "<Data><Limit UserName=\"" + Rijndael.EncryptSimple("KASIA") + "\" LimitPerDay=\"" + Rijndael.EncryptSimple("abc") + "\" /></Data>");
            // OnStart is not public, so it is called through reflection.
            MethodInfo onStart = typeof(ChildGuardianService.ChildGuardianService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // Invoke wraps whatever OnStart throws in a TargetInvocationException. The inner
                // FormatException is expected because the stored LimitPerDay does not parse as a
                // number.
                Exception e = Assert.Throws<TargetInvocationException>(() => onStart.Invoke(new ChildGuardianService.ChildGuardianService(), new object[] { new string[0] }));
                Assert.IsType<FormatException>(e.InnerException);
            }
            finally
            {
                // AppLog.eventLog is reset to null, so later tests write through the static
                // EventLog.WriteEntry path under Constans.ServiceName, whatever the start attempt
                // left in the field.
                AppLog.eventLog = null;
            }
        }

        [Fact]
        public void CouponsAreUniqueAndReadBack()
        {
            IncreaseXMLFile increases = new IncreaseXMLFile();
            Increase first = increases.GenerateNewIncrease();
            Increase second = increases.GenerateNewIncrease();
            increases.SaveXMLToFile();

            // Two codes made by the same file object must differ and have Constans.CodeLength
            // characters.
            Assert.NotEqual(first.Code, second.Code);
            Assert.Equal(Constans.CodeLength, first.Code.Length);
            Increase read = new IncreaseXMLFile().GetIncreaseForCode(second.Code);
            Assert.Equal(30, read.Time);
        }

        [Fact]
        public void LicenceIsReadBackAndTrialEndsAfter31Days()
        {
            // The install date is set 40 days back, past the 31-day trial the test name gives.
            object previous = Machine.SetInstallDate(Rijndael.EncryptSimple(DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd")));
            try
            {
                LicenseXMLFile file = new LicenseXMLFile();
                file.License = new License("cgs-1234", LocalComputer.GetComputerUniqueCode(), "rodzic@example.pl", DateTime.Today, DateTime.Today, true);
                file.SaveXMLToFile();

                License read = new LicenseXMLFile().License;
                // The code is given in lower case and is expected back in upper case.
                Assert.Equal("CGS-1234", read.LicenseCode);
                Assert.True(read.IsActivated);
                Assert.True(read.FullVersion);
                Assert.Equal(DateTime.Today.AddDays(-40), read.InstallationDate);

                // After this save with false, a fresh read is expected to report FullVersion as
                // false.
                file.SaveXMLToFileNoCheckActivation(false);
                Assert.False(new LicenseXMLFile().License.FullVersion);
            }
            finally
            {
                Machine.SetInstallDate(previous);
            }
        }
    }
}
