using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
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
        private const string Ann = "{'accounts':[{'email':'ann@example.com','password':'p&ss word','username':'Ann Lee','google':'g-123'}]}";
        private const string ThisPc = "TESTPC";
        private const string ThisPcIps = "192.0.2.10";

        private static JToken PcOf(JObject state, string email)
        {
            return state["computers"].FirstOrDefault(pc => (string)pc["email"] == email && (string)pc["hostname"] == ThisPc);
        }

        private static string AccountsFile()
        {
            return File.ReadAllText(LoginAccountAPI.AccountsPath);
        }

        /// <summary>
        /// This PC as the detector leaves it (host name and address known), signed out: in the
        /// test runner's folder, with no saved account; the saved account is removed at the end.
        /// </summary>
        private sealed class SignedOutPc : IDisposable
        {
            public SignedOutPc()
            {
                // Under Mono, in the test runner's own application domain, the first HttpUtility
                // call (the sign-in's) would look up its encoder in the ASP.NET configuration, which
                // then takes the place of the runner's settings; with the encoder given, it looks
                // nothing up.
                System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
                Environment.CurrentDirectory = GlobalSettings.BasePath;
                File.Delete(LoginAccountAPI.AccountsPath);
                // With no saved account this returns at once, once an update still running from
                // an earlier sign-in has left the account lock.
                LoginAccountAPI.UpdateThisPcIpsForLatestAccount();
                LoginAccountAPI.PcDataOfAccount = null;
                LoginAccountAPI.IfAnyAccountLogin = false;
                LoginAccountAPI.IfThisPcLinked = false;
                LoginAccountAPI.IfSetThisPcLink = false;
                LoginAccountAPI.HostNickname = null;
                LoginAccountAPI.HostName = ThisPc;
                LoginAccountAPI.LocalHostIps = ThisPcIps;
                LoginAccountAPI.MacAddress = "02005E000001";
                LoginAccountAPI.SubnetMask = "255.255.255.0";
            }

            public void Dispose()
            {
                File.Delete(LoginAccountAPI.AccountsPath);
            }
        }

        [ServerFact]
        public void SignInIsRefusedOrAcceptedAndTheAccountsRemoteClientIsLetIn()
        {
            using (var standIn = new StandInService(Ann))
            using (var server = new ServerProcess("CPU | Test CPU | Load | CPU Core #1 | 25\n", prepare: StandInService.PointServerAtStandIn))
            using (var local = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = local.CreateHubProxy("ComputerHub");
                local.Start().Wait();
                Assert.Equal("Wrong email or password.", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "wrong").Result);
                Assert.NotEqual("True", hub.Invoke<string>("AuthenticateExternalAccount", "ann@example.com", "g-999", "Ann G", "google").Result);
                Assert.Null(hub.Invoke<string>("GetAuthenticateToken").Result);
                Assert.False(File.Exists(Path.Combine(server.Folder, "Accounts.xml")));

                Assert.Equal("True", hub.Invoke<string>("AuthenticateExternalAccount", "ann@example.com", "g-123", "Ann G", "google").Result);
                Assert.Equal("Ann G", hub.Invoke<string>("GetUserName").Result);
                Assert.Equal("True", hub.Invoke<string>("AuthenticateAccount", "ann@example.com", "p&ss word").Result);
                Assert.Equal("Ann", hub.Invoke<string>("GetUserName").Result);
                string token = hub.Invoke<string>("GetAuthenticateToken").Result;
                Assert.Equal((string)standIn.State()["accounts"][0]["token"], token);
                Assert.Contains("<Account>ann@example.com</Account>", File.ReadAllText(Path.Combine(server.Folder, "Accounts.xml")));
                Assert.Contains(hub.Invoke<AccountPcData[]>("GetAccountAllPcData", "ann@example.com").Result, pc => pc.HostName == Dns.GetHostName());

                using (var intruder = new HubConnection("http://127.0.0.1:9143/"))
                {
                    intruder.Headers.Add("user", "ann@example.com");
                    intruder.Headers.Add("password", "wrong");
                    intruder.CreateHubProxy("ComputerHub");
                    Assert.ThrowsAny<Exception>(() => intruder.Start().Wait());
                }
                using (var remote = new HubConnection("http://127.0.0.1:9143/"))
                {
                    remote.Headers.Add("user", "ann@example.com");
                    remote.Headers.Add("password", token);
                    var remoteHub = remote.CreateHubProxy("ComputerHub");
                    var reports = new List<MyComputer>();
                    remoteHub.On<MyComputer>("Report", report => { lock (reports) reports.Add(report); });
                    remote.Start().Wait();
                    remoteHub.Invoke("StartReport").Wait();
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

        [Fact]
        public void ThisPcIsUnlinkedLinkedRenamedAndRemovedAtTheAccount()
        {
            using (var standIn = new StandInService(Ann))
            using (new SignedOutPc())
            {
                var hub = new ComputerDataHub();
                Assert.Equal("True", hub.AuthenticateAccount("ann@example.com", "p&ss word"));
                // The first sign-in on this PC adds it linked, then gives it this PC's address.
                JToken pc = PcOf(standIn.WaitFor(s => (string)PcOf(s, "ann@example.com")?["ips"] == ThisPcIps), "ann@example.com");
                Assert.Equal("True", (string)pc["linkstatus"]);

                hub.UnlinkSpecificPcDataOfAccount("ann@example.com", ThisPc);
                Assert.Equal("False", (string)PcOf(standIn.State(), "ann@example.com")["linkstatus"]);

                hub.UpdateThisPcDataIfLinkThisPc();
                Assert.Equal("True", (string)PcOf(standIn.State(), "ann@example.com")["linkstatus"]);
                Assert.Contains("<IfThisPcLinked>true</IfThisPcLinked>", AccountsFile());

                hub.UpdateHostNickname(ThisPc, "Desk");
                Assert.Equal("Desk", (string)PcOf(standIn.State(), "ann@example.com")["hostnickname"]);
                Assert.Contains(hub.GetAccountAllPcData("ann@example.com"), p => p.HostName == ThisPc && p.HostNickname == "Desk");

                hub.SetIfThisPcLinked(false);
                Assert.Contains("<IfThisPcLinked>false</IfThisPcLinked>", AccountsFile());
                hub.RevomeThisPcDataIfUnlink();
                standIn.WaitFor(s => PcOf(s, "ann@example.com") == null);

                hub.SetLoginStatus(false);
                var saved = new List<Core.XMLRecord.LoginAccountXmlStructure>();
                Core.XMLRecord.XMLProcessHelper.LoadXMLRecord(ref saved, LoginAccountAPI.AccountsPath, "Accounts_damaged.xml");
                Assert.Equal(new[] { "", "ann@example.com" }, saved.Select(a => a.Account ?? ""));
            }
        }

        [Fact]
        public void APcSignedInStaysLinkedOnlyWhileTheAccountHasAtMostFourLinkedPcs()
        {
            string others = string.Join(",", Enumerable.Range(1, 4).Select(i =>
                "{'email':'four@example.com','hostname':'PC" + i + "','ips':'10.0.0." + i + "','linkstatus':'True'}," +
                "{'email':'three@example.com','hostname':'PC" + i + "','ips':'10.0.0." + i + "','linkstatus':'" + (i < 4) + "'}"));
            using (var standIn = new StandInService("{'accounts':[{'email':'four@example.com','password':'x'},{'email':'three@example.com','password':'x'}],'computers':[" + others + "]}"))
            {
                foreach (var account in new[] { "four@example.com", "three@example.com" })
                {
                    using (new SignedOutPc())
                    {
                        Assert.Equal("True", new ComputerDataHub().AuthenticateAccount(account, "x"));
                        JToken pc = PcOf(standIn.WaitFor(s => (string)PcOf(s, account)?["ips"] == ThisPcIps), account);
                        bool linked = account == "three@example.com";
                        Assert.Equal(linked ? "True" : "False", (string)pc["linkstatus"]);
                        Assert.Equal(linked, LoginAccountAPI.IfThisPcLinked);
                    }
                }
            }
        }
    }
}
