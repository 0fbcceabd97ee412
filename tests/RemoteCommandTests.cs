/*
 * Checks remote commands and bug reports against StandInService, a separate program started per
 * test with a given state and queried over HTTP. The server tests start a ServerProcess whose
 * prepare step rewrites its config through PointServerAtStandIn, then wait for the server to
 * register with StandInService. One test then sends a component setting through CallBackEndService
 * and watches for it as a hub broadcast; the other signs in and asks StandInService whether the
 * registered server is alive. The bug report test runs in-process and reads the posted ticket back
 * from StandInService's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CAMV2.Core;
using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CAMV2.Tests
{
    /// <summary>
    /// Remote commands through the remote command hub, and the bug report, against the service stand-in.
    /// </summary>
    public class RemoteCommandTests
    {
        /// <summary>
        /// Initial state for StandInService: one account and its password, the pair the sign-in
        /// test authenticates with.
        /// </summary>
        private const string Ann = "{'accounts':[{'email':'ann@example.com','password':'secret'}]}";
        private const string Sensors = "CPU | Test CPU | Load | CPU Core #1 | 25\n";

        [ServerFact]
        public void AKrakenSettingSentThroughTheHubReachesTheServerOfTheSavedAccount()
        {
            using (var standIn = new StandInService(Ann))
            using (new ServerProcess(Sensors, prepare: folder =>
            {
                // prepare runs after the build is copied and before the server starts. So the
                // server reads the rewritten config and this Accounts.xml, which marks the account
                // as linked to this PC.
                StandInService.PointServerAtStandIn(folder);
                File.WriteAllText(Path.Combine(folder, "Accounts.xml"),
                    "<ArrayOfLoginAccountXmlStructure><LoginAccountXmlStructure><Account>ann@example.com</Account><IfThisPcLinked>true</IfThisPcLinked></LoginAccountXmlStructure></ArrayOfLoginAccountXmlStructure>");
            }))
            using (var local = new HubConnection(ServerProcess.LocalUrl))
            {
                // WaitFor polls for up to 30 seconds, and Single also fails if more than one
                // server registered. With the account already linked, registration happens without
                // any sign-in.
                JToken registered = standIn.WaitFor(s => s["servers"].Any())["servers"].Single();
                Assert.Equal("ann@example.com", (string)registered["user"]);

                var hub = local.CreateHubProxy("ComputerHub");
                var broadcasts = new List<List<KrakenXMLOverview>>();
                // Callbacks arrive on other threads, so the list is locked both here and where it
                // is checked.
                hub.On<List<KrakenXMLOverview>>("BoardcastKrakenSettings", settings => { lock (broadcasts) broadcasts.Add(settings); });
                local.Start().Wait();
                hub.Invoke("StartReport").Wait();

                var color = new ColorRGB { R = 12, G = 34, B = 56 };
                var setting = new KrakenXMLOverview { StandardIsChecked = true, Standard = color, Breathing = color, Blink = color };
                string[] ipAndHost = ((string)registered["ip"]).Split(new[] { '_' }, 2);
                // The setting goes out as JSON under the key "Kraken0"; the loop below then waits
                // for the server to broadcast it on the local hub.
                CallBackEndService.ClientChangeComponentSetting("ann@example.com", ipAndHost[0], ipAndHost[1], "Kraken",
                    new Dictionary<string, string> { { "Kraken0", JsonConvert.SerializeObject(setting) } });

                // Waits up to 100 × 100 ms, about 10 seconds, for a broadcast of exactly one
                // setting whose checked flag and green value 34 match what was sent. Returning
                // from inside the loop passes the test.
                for (int wait = 0; wait < 100; wait++)
                {
                    lock (broadcasts)
                    {
                        if (broadcasts.Any(b => b.Count == 1 && b[0].StandardIsChecked && b[0].Standard.G == 34))
                            return;
                    }
                    Thread.Sleep(100);
                }
                Assert.Fail("the server did not take the setting");
            }
        }

        [ServerFact]
        public void IsServerAliveIsAnsweredByTheServerRegisteredAtSignIn()
        {
            using (var standIn = new StandInService(Ann))
            using (new ServerProcess(Sensors, prepare: StandInService.PointServerAtStandIn))
            using (var local = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = local.CreateHubProxy("ComputerHub");
                local.Start().Wait();
                // Nothing is registered before sign-in here, unlike in the linked-account test.
                Assert.Empty(standIn.State()["servers"]);
                Assert.Equal("True", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "secret").Result);

                string ip = (string)standIn.WaitFor(s => s["servers"].Any())["servers"].Single()["ip"];
                // Both the email and the ip go into the query string escaped; "@" becomes %40.
                Assert.Equal("true", StandInService.Get("standin/isserveralive?user=ann%40example.com&ip=" + Uri.EscapeDataString(ip)));
            }
        }

        [Fact]
        public void ABugReportArrivesWithTheLogFilesAttached()
        {
            using (var standIn = new StandInService("{}"))
            {
                // The log files below are written by relative path, so they land in
                // GlobalSettings.BasePath, made the current folder here.
                Environment.CurrentDirectory = GlobalSettings.BasePath;
                // The bug report is posted to StandInService through this variable.
                Environment.SetEnvironmentVariable("CAMV2_USERVOICE_URL", StandInService.Url);
                File.WriteAllText("ErrorLog-ClientSide.xml", "<Errors>client side</Errors>");
                File.WriteAllText("FlowRecord-DetectKraken.xml", "<Flow>kraken</Flow>");
                try
                {
                    UserVoiceReport.PostBugReport("ann@example.com", "The cooler stays red");

                    JToken ticket = standIn.State()["tickets"].Single();
                    Assert.Equal("ann@example.com", (string)ticket["email"]);
                    Assert.Equal("The cooler stays red", (string)ticket["message"]);
                    // Attachments are keyed by file name without its .xml extension, with their
                    // content Base64-encoded; decoding as UTF-8 must give back the text written
                    // above.
                    var attached = ticket["attachments"].ToDictionary(a => (string)a["name"], a => Encoding.UTF8.GetString(Convert.FromBase64String((string)a["data"])));
                    Assert.Equal("<Errors>client side</Errors>", attached["ErrorLog-ClientSide"]);
                    Assert.Equal("<Flow>kraken</Flow>", attached["FlowRecord-DetectKraken"]);
                }
                finally
                {
                    // Removes the files and the variable even on failure, since both would
                    // otherwise outlive this test in the process.
                    File.Delete("ErrorLog-ClientSide.xml");
                    File.Delete("FlowRecord-DetectKraken.xml");
                    Environment.SetEnvironmentVariable("CAMV2_USERVOICE_URL", null);
                }
            }
        }
    }
}
