using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    public class ServerTests
    {
        const string Sensors = "CPU | Test CPU | Clock | CPU Core #1 | 3400\nCPU | Test CPU | Load | CPU Core #1 | 25\nCPU | Test CPU | Temperature | CPU Core #1 | 41\n";

        [ServerFact]
        public void LifetimeAnswersAliveUnderItsWholePrefix()
        {
            using (new ServerProcess(Sensors))
            {
                Assert.Equal("alive", ServerProcess.Get("lifetime"));
                // A deeper path under the prefix gets the same answer as /lifetime itself.
                Assert.Equal("alive", ServerProcess.Get("lifetime/any"));
            }
        }

        [ServerFact]
        public void LocalClientReceivesTheDetectorsReportEverySecond()
        {
            using (new ServerProcess(Sensors))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                var reports = new List<MyComputer>();
                hub.On<MyComputer>("Report", report => { lock (reports) reports.Add(report); });
                connection.Start().Wait();
                Assert.True(hub.Invoke<bool>("DetectIfServerCanBeConnected").Result);
                hub.Invoke("StartReport").Wait();
                // 3.5 seconds at one report a second; the range of 2 to 5 leaves room for timing
                // around start.
                Thread.Sleep(3500);
                lock (reports)
                {
                    Assert.InRange(reports.Count, 2, 5);
                    Assert.Equal("Test CPU", reports[0].CPUs[0].Name);
                    // 41 and 25 come from the temperature and load lines of Sensors.
                    Assert.Equal(41, reports[0].CPUs[0].Temperature);
                    Assert.Equal(25, reports[0].CPUs[0].Load);
                }
            }
        }

        [ServerFact]
        public void ClientFromAnotherAddressWithoutTheAccountIsRefused()
        {
            using (new ServerProcess(Sensors))
            using (var connection = new HubConnection("http://127.0.0.1:9143/"))
            {
                connection.Headers.Add("user", "someone@example.com");
                connection.Headers.Add("password", "wrong");
                connection.CreateHubProxy("ComputerHub");
                Assert.ThrowsAny<Exception>(() => connection.Start().Wait());
            }
        }
    }
}
