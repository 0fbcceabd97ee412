/*
 * These tests run the server program against a StandInService seeded with account JSON, call its
 * ComputerHub through a local hub connection, and then check both the service's recorded state and
 * the files the server writes in its folder. In each test the service is built first, then the
 * ServerProcess that is pointed at it by PointServerAtStandIn, then the connection. The using
 * blocks dispose them in reverse order. PcOf picks this PC's entry out of a state snapshot. Where
 * a test waits through WaitFor instead of reading State once, it expects the change to arrive
 * after the hub call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using CAMV2.Core;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// Sign-in and this PC's record at the account, against the service stand-in.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// The seed holds one account. Its password contains '&amp;' and a space, and its google id
        /// is 'g-123', which the sign-in test uses as the external id it must accept.
        /// </summary>
        private const string Ann = "{'accounts':[{'email':'ann@example.com','password':'p&ss word','username':'Ann Lee','google':'g-123'}]}";
        /// <summary>
        /// One CPU load line in the pipe-separated sensor form "type | name | sensor type | sensor
        /// | value", the same form GpuLines builds.
        /// </summary>
        private const string Sensors = "CPU | Test CPU | Load | CPU Core #1 | 25\n";
        /// <summary>
        /// Entries under "computers" at the service are matched to this PC by this host name.
        /// </summary>
        private static readonly string ThisPc = Dns.GetHostName();
        /// <summary>
        /// This PC's LAN address: build-and-test.sh gives the tests' namespace a veth pair with it.
        /// </summary>
        private static readonly string ThisPcAddress = Environment.GetEnvironmentVariable("CAMV2_TEST_LAN_ADDRESS");

        /// <summary>
        /// Returns null when there is no matching entry, so the predicates passed to WaitFor use ?.
        /// and treat a missing entry as "not yet".
        /// </summary>
        private static JToken PcOf(JObject state, string email)
        {
            // Both email and hostname must match, because several accounts can list the same host
            // name, as the PC1 to PC4 entries of the third test do.
            return state["computers"].FirstOrDefault(pc => (string)pc["email"] == email && (string)pc["hostname"] == ThisPc);
        }

        [ServerFact]
        public void SignInIsRefusedOrAcceptedAndTheAccountsRemoteClientIsLetIn()
        {
            using (var standIn = new StandInService(Ann))
            using (var server = new ServerProcess(Sensors, prepare: StandInService.PointServerAtStandIn))
            using (var local = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(local);
                // A wrong password gets the message text back instead of "True".
                Assert.Equal("Wrong email or password.", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "wrong").Result);
                // An external id that differs from the stored 'g-123' must not sign in, whatever
                // display name is sent.
                Assert.NotEqual("True", hub.Invoke<string>("AuthenticateExternalAccount", "ann@example.com", "g-999", "Ann G", "google").Result);
                // After only failed attempts there is no token, and the server has not written
                // Accounts.xml.
                Assert.Null(hub.Invoke<string>("GetAuthenticateToken").Result);
                Assert.False(File.Exists(Path.Combine(server.Folder, "Accounts.xml")));

                // With the stored external id the sign-in succeeds, and the user name becomes the
                // display name passed with it.
                Assert.Equal("True", hub.Invoke<string>("AuthenticateExternalAccount", "ann@example.com", "g-123", "Ann G", "google").Result);
                Assert.Equal("Ann G", hub.Invoke<string>("GetUserName").Result);
                // A later password sign-in replaces that name: the expected "Ann" is neither "Ann
                // G" nor the seeded 'Ann Lee'.
                Assert.Equal("True", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "p&ss word").Result);
                Assert.Equal("Ann", hub.Invoke<string>("GetUserName").Result);
                // The token the server holds must be the same token the service stored for the
                // account.
                string token = hub.Invoke<string>("GetAuthenticateToken").Result;
                Assert.Equal((string)standIn.State()["accounts"][0]["token"], token);
                Assert.Contains("<Account>ann@example.com</Account>", File.ReadAllText(Path.Combine(server.Folder, "Accounts.xml")));
                Assert.Contains(hub.Invoke<AccountPcData[]>("GetAccountAllPcData", "ann@example.com").Result, pc => pc.HostName == ThisPc);

                // A remote client sends its account and secret as "user" and "password" headers.
                // With a wrong password, Start must fail.
                using (var intruder = new HubConnection("http://127.0.0.1:9143/"))
                {
                    intruder.Headers.Add("user", "ann@example.com");
                    intruder.Headers.Add("password", "wrong");
                    intruder.CreateHubProxy("ComputerHub");
                    Assert.ThrowsAny<Exception>(() => intruder.Start().Wait());
                }
                // The same headers carrying the account's token are let in.
                using (var remote = new HubConnection("http://127.0.0.1:9143/"))
                {
                    remote.Headers.Add("user", "ann@example.com");
                    remote.Headers.Add("password", token);
                    var remoteHub = remote.CreateHubProxy("ComputerHub");
                    var reports = new List<MyComputer>();
                    // The Report handler runs on the connection's thread, so the list is locked
                    // both here and where it is read.
                    remoteHub.On<MyComputer>("Report", report => { lock (reports) reports.Add(report); });
                    remote.Start().Wait();
                    remoteHub.Invoke("StartReport").Wait();
                    // StartReport is followed by a fixed 2.5 s wait for reports to arrive.
                    Thread.Sleep(2500);
                    lock (reports)
                    {
                        Assert.NotEmpty(reports);
                        // The public address is the stand-in's answer: this PC called it from 127.0.0.1.
                        Assert.Equal("127.0.0.1", reports[0].NetStatus.PublicIP);
                    }
                }
            }
        }

        [ServerFact]
        public void ThisPcIsLinkedWithItsAddressUnlinkedRenamedAndRemovedAtTheAccount()
        {
            using (var standIn = new StandInService(Ann))
            using (var server = new ServerProcess(Sensors, prepare: StandInService.PointServerAtStandIn))
            using (var local = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(local);
                // AccountsPath is joined under the server's folder, so it is a relative path.
                string accounts = Path.Combine(server.Folder, LoginAccountAPI.AccountsPath);
                Assert.Equal("True", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "p&ss word").Result);
                // The first sign-in on this PC adds it linked, then gives it this PC's address, and
                // the server registers at the remote command hub as ADDRESS_HOST.
                JObject state = standIn.WaitFor(s => (string)PcOf(s, "ann@example.com")?["ips"] == ThisPcAddress && s["servers"].Any());
                // The link status is stored as the strings "True" and "False", not as JSON
                // booleans.
                Assert.Equal("True", (string)PcOf(state, "ann@example.com")["linkstatus"]);
                Assert.Equal(ThisPcAddress + "_" + ThisPc, (string)state["servers"].Single()["ip"]);

                // The unlink is read back at once without WaitFor, so the service must already
                // show "False" when the call returns.
                hub.Invoke("UnlinkSpecificPcDataOfAccount", "ann@example.com", ThisPc).Wait();
                Assert.Equal("False", (string)PcOf(standIn.State(), "ann@example.com")["linkstatus"]);

                // The flag is set first so that UpdateThisPcDataIfLinkThisPc re-links this PC. The
                // same flag is also written to Accounts.xml.
                hub.Invoke("SetIfThisPcLinked", true).Wait();
                hub.Invoke("UpdateThisPcDataIfLinkThisPc").Wait();
                JToken pc = PcOf(standIn.State(), "ann@example.com");
                Assert.Equal("True", (string)pc["linkstatus"]);
                Assert.Equal(ThisPcAddress, (string)pc["ips"]);
                Assert.Contains("<IfThisPcLinked>true</IfThisPcLinked>", File.ReadAllText(accounts));

                // The new nickname must appear both at the service and in the server's own account
                // list.
                hub.Invoke("UpdateHostNickname", ThisPc, "Desk").Wait();
                Assert.Equal("Desk", (string)PcOf(standIn.State(), "ann@example.com")["hostnickname"]);
                Assert.Contains(hub.Invoke<AccountPcData[]>("GetAccountAllPcData", "ann@example.com").Result, p => p.HostName == ThisPc && p.HostNickname == "Desk");

                hub.Invoke("SetIfThisPcLinked", false).Wait();
                Assert.Contains("<IfThisPcLinked>false</IfThisPcLinked>", File.ReadAllText(accounts));
                // The entry is dropped only after the flag is false. The test waits until PcOf
                // finds nothing.
                hub.Invoke("RevomeThisPcDataIfUnlink").Wait();
                standIn.WaitFor(s => PcOf(s, "ann@example.com") == null);

                hub.Invoke("SetLoginStatus", false).Wait();
                // Signing out leaves an entry without an account ahead of the signed-in one.
                // Elements that lack an Account element read as "".
                Assert.Equal(new[] { "", "ann@example.com" }, XDocument.Load(accounts).Root.Elements().Select(a => (string)a.Element("Account") ?? ""));
            }
        }

        [ServerFact]
        public void APcSignedInStaysLinkedOnlyWhileTheAccountHasAtMostFourLinkedPcs()
        {
            // Entries PC1 to PC4 are made for each account. For four@, all four are linked. For
            // three@, the linkstatus is bool.ToString of i < 4, so PC1 to PC3 get "True" and PC4
            // gets "False".
            string others = string.Join(",", Enumerable.Range(1, 4).Select(i =>
                "{'email':'four@example.com','hostname':'PC" + i + "','ips':'10.0.0." + i + "','linkstatus':'True'}," +
                "{'email':'three@example.com','hostname':'PC" + i + "','ips':'10.0.0." + i + "','linkstatus':'" + (i < 4) + "'}"));
            using (var standIn = new StandInService("{'accounts':[{'email':'four@example.com','password':'x'},{'email':'three@example.com','password':'x'}],'computers':[" + others + "]}"))
            {
                foreach (var account in new[] { "four@example.com", "three@example.com" })
                {
                    // Each account gets a fresh server, so this PC signs in as a new PC for each
                    // of them.
                    using (new ServerProcess(Sensors, prepare: StandInService.PointServerAtStandIn))
                    using (var local = new HubConnection(ServerProcess.LocalUrl))
                    {
                        Assert.Equal("True", ServerProcess.Connect(local).Invoke<string>("AuthenticateAccount", account, "x").Result);
                        // The test waits until this PC's entry carries its address, then reads
                        // that entry's link status.
                        JToken pc = PcOf(standIn.WaitFor(s => (string)PcOf(s, account)?["ips"] == ThisPcAddress), account);
                        // For three@, this PC makes a fourth linked PC and stays linked. For
                        // four@, it would be a fifth, so the expected value is "False".
                        Assert.Equal(account == "three@example.com" ? "True" : "False", (string)pc["linkstatus"]);
                    }
                }
            }
        }

        [Fact]
        public void RegisterAccountAddsANewAccountAndRefusesAnExistingOne()
        {
            using (var standIn = new StandInService(Ann))
            {
                // The hub is created in this process, not through ServerProcess.
                var hub = new ComputerDataHub();
                Assert.Equal("OK", hub.RegisterAccount("bob@example.com", "pw"));
                Assert.Contains(standIn.State()["accounts"], a => (string)a["email"] == "bob@example.com" && (string)a["password"] == "pw");
                // An email already held by the service is refused with this message, and "OK" is
                // returned only for a new one.
                Assert.Equal("The account already exists.", hub.RegisterAccount("ann@example.com", "pw"));
            }
        }
    }
}
