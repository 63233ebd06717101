/*
 * Each test gets a fresh setup: clean files, kasia logged on with a 5-minute limit, FILE
 * communication, and the server's question loop running on its own thread until it reports
 * working. Requests are written and answered through the commands and answers files, as FileServer
 * sends them. xUnit builds a new instance per test, so the constructor and Dispose bracket every
 * Fact; teardown stops the loop, joins its thread and logs kasia off.
 */
using System;
using System.Threading;
using DALDAZA;
using Xunit;

namespace ChildGuardian.Tests
{
    /// <summary>
    /// Requests through NamedPipeServer's FILE loop, as the service runs it, sent as the tools send them.
    /// </summary>
    public class RequestTests : IDisposable
    {
        private LimitCounter counter;
        private NamedPipeServer server = new NamedPipeServer();
        private Thread serverThread;

        public RequestTests()
        {
            Machine.CleanDataFiles();
            Machine.LogOn("kasia");
            Machine.WriteLimit("kasia", 5);
            // Must come after CleanDataFiles, which sets the communicator back to NamedPipes.
            Constans.Communicator = Constans.CommunicationType.FILE;
            counter = new LimitCounter();
            // The counter is passed by ref, so the server works on the same instance the tests
            // inspect.
            server.StartServerStream(ref counter);
            serverThread = new Thread(server.WaitForQuestions);
            serverThread.Start();
            Assert.True(Machine.WaitFor(TestNetbiosServer.IsWorking));
        }

        public void Dispose()
        {
            server.StopServerStream();
            serverThread.Join();
            // Checked after Join, so the loop has already ended.
            Assert.False(TestNetbiosServer.IsWorking());
            Machine.LogOff("kasia");
        }

        private static string Ask(string message)
        {
            return FileServer.SendMessageToFile(Constans.AnswersFile, Constans.CommandsFile, message);
        }

        [Fact]
        public void GetTimeAnswersLimitOfLoggedOnUser()
        {
            // The 60 seconds added show up as the 1 beside the limit 5 in the answer.
            counter.AddTime(60);
            Assert.Equal("5|1|Naliczanie działa", Ask("GetTime"));
        }

        [Fact]
        public void TryIncreaseTakesCouponOnce()
        {
            IncreaseXMLFile increases = new IncreaseXMLFile();
            string code = increases.GenerateNewIncrease().Code;
            Increase expired = increases.GenerateNewIncrease();
            expired.ExpireDate = DateTime.Today.AddDays(-1);
            increases.SaveXMLToFile();
            // The counter keeps its own copy of the coupons, so it rereads them after the save.
            counter.IncreaseXMLFile.ReadXMLFromFile();
            counter.AddTime(60);

            // TryIncrease is answered with GetCode and the next message is taken as the code; the
            // expired coupon gets Bad, and a new TryIncrease is needed before the next code.
            Assert.Equal("GetCode", Ask("TryIncrease"));
            Assert.Equal("Bad", Ask(expired.Code));
            Assert.Equal("GetCode", Ask("TryIncrease"));
            Assert.Equal("OK|30", Ask(code));
            // The 30 granted minutes land in the day limits file and the used coupon is gone, so
            // sending it again gives Bad.
            Assert.Equal(30, new DayLimitsXMLFile(new LimitsXMLFile()).GetDayLimitForUser("KASIA").LimitIncreaseMinutes);
            Assert.Null(new IncreaseXMLFile().GetIncreaseForCode(code));

            Assert.Equal("GetCode", Ask("TryIncrease"));
            Assert.Equal("Bad", Ask(code));
        }

        [Fact]
        public void PauseAndStartSwitchCounting()
        {
            Assert.Equal("ok", Ask("Pause"));
            Assert.True(counter.ServiceIsPaused);
            Assert.EndsWith("|Naliczanie limitu wstrzymane", Ask("GetTime"));
            Assert.Equal("ok", Ask("Start"));
            Assert.False(counter.ServiceIsPaused);
        }

        [Fact]
        public void RereadConfigTakesInChangedLimits()
        {
            Assert.Equal("ok", Ask("RereadConfig"));
            LimitsXMLFile limits = new LimitsXMLFile();
            limits.GetLimitForUser("KASIA").LimitPerDayMinutes = 10;
            limits.SaveXMLToFile();
            // Waits six seconds after saving, giving the reread that RereadConfig asked for time
            // to see the changed file before the counter is checked.
            Thread.Sleep(6000);

            counter.AddTime(60);
            Assert.Equal(10, counter.LimitsXMLFile.GetLimitForUser("KASIA").LimitPerDayMinutes);
        }
    }
}
