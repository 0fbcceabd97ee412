/*
 * Exercises the server's overlay side and its network announcement. Most tests start a copy of the
 * server through ServerProcess with a fixed sensors text. They talk to it over the IPC remoting
 * channel or a ComputerHub hub connection, then inspect the files it writes into its own folder.
 * FPSRecordProcessor is instead called in-process and its results are read back from its static
 * members, so that test shares that state with anything else in the same process calling it. The
 * two announcement tests build veth pairs and a second network namespace with the ip tool, listen
 * there from a thread moved in by setns, and remove what they built in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using CAMV2.Core.XMLRecord;
using CAMV2.Data.Remoting;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CAMV2.Tests
{
    /// <summary>
    /// A test that joins the server's namespace to a second one of its own by a veth pair: it
    /// needs root inside the namespace that build-and-test.sh makes; elsewhere it is skipped.
    /// </summary>
    public sealed class SecondNamespaceFactAttribute : FactAttribute
    {
        public SecondNamespaceFactAttribute()
        {
            // Without CAMV2_TEST_NETNS set, or when not running as root, Skip is set and xUnit
            // reports the test as skipped rather than running it. Root is needed because the test
            // calls ip and setns.
            if (Environment.GetEnvironmentVariable("CAMV2_TEST_NETNS") == null || Environment.UserName != "root")
                Skip = "needs root inside a network namespace of its own: run ./build-and-test.sh as root";
        }
    }

    public class OverlayTests
    {
        /// <summary>
        /// One reading per line, as pipe-separated fields; the dump test shows them grouped as
        /// hardware type and name, then sensor type, then sensor name with its value.
        /// </summary>
        const string Sensors = "CPU | Test CPU | Clock | CPU Core #1 | 3400\nCPU | Test CPU | Temperature | CPU Core #1 | 41\n";

        private static ICAMRemoteObject Overlay()
        {
            // The IPC client channel is registered only when none with the default name "ipc
            // client" exists yet, because registering a second channel with the same name throws.
            // The proxy returned below does not contact the server until its first call.
            if (ChannelServices.GetChannel("ipc client") == null)
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            return (ICAMRemoteObject)Activator.GetObject(typeof(ICAMRemoteObject), "ipc://CAMV2/CAMRemoteObject");
        }

        private static FPSDataEntity Sample(string game, double fps, DateTime time)
        {
            return new FPSDataEntity { GameName = game, RawFPS = fps, RecordTime = time };
        }

        [ServerFact]
        public void OverlayClientGetsTheSnapshotAndItsFpsSamplesAreSaved()
        {
            using (var server = new ServerProcess(Sensors))
            {
                ICAMRemoteObject overlay = Overlay();
                Assert.Equal("Test CPU", overlay.GetData().CPUs[0].Name);
                Assert.True(string.IsNullOrEmpty(overlay.GetAccount()));
                Assert.True(overlay.GetOverlaySetting().Enabled);

                // A sample every 3 seconds of game time; a minute of them closes a record file.
                DateTime start = DateTime.Now.AddSeconds(15);
                // 45 samples at 3 seconds span 0 to 132 seconds of game time, with RawFPS 40 to
                // 84, so each saved value shows which sample it was. The 200 ms pauses keep the
                // loop to about 9 seconds of wall time.
                for (int i = 0; i < 45; i++)
                {
                    overlay.ReceiveFPSData(Sample("Game", 40 + i, start.AddSeconds(3 * i)));
                    Thread.Sleep(200);
                }
                // Gives the server time to write its record files before they are read.
                Thread.Sleep(2000);

                var saved = new List<FPSDataEntity>();
                var serializer = new DataContractJsonSerializer(typeof(List<FPSDataEntity>));
                // File names end in a yyyyMMddHHmmss time, so ordering them by name orders them by
                // time.
                foreach (string file in Directory.GetFiles(Path.Combine(server.Folder, "FPSRecord")).OrderBy(name => name))
                {
                    List<FPSDataEntity> minute;
                    using (var stream = File.OpenRead(file))
                        minute = ((List<FPSDataEntity>)serializer.ReadObject(stream)).Where(s => s.GameName == "Game").ToList();
                    if (minute.Count == 0)
                        continue;
                    // Files list samples newest first, since the ascending check below needs the
                    // Reverse. So this asserts that each file is named after the time of its
                    // newest sample.
                    Assert.Equal("FPSList-" + minute[0].RecordTime.ToString("yyyyMMddHHmmss"), Path.GetFileName(file));
                    // Turns a file's newest-first order into oldest-first, so that saved ends up
                    // in send order across files.
                    minute.Reverse();
                    saved.AddRange(minute);
                }
                // Past a minute of game time, so the per-minute average has been taken.
                Assert.InRange(saved.Count, 21, 45);
                // 21 is the lower bound because samples 0 to 20 cover game times 0 to 60 seconds.
                // This check then requires saved to be exactly the first saved.Count samples sent,
                // with no gap, duplicate or reordering; e.g. 21 saved must read 40 to 60.
                Assert.Equal(Enumerable.Range(40, saved.Count).Select(fps => (double)fps), saved.Select(s => s.RawFPS));
            }
        }

        [Fact]
        public void ProcessorAveragesTheCurrentGameAndEachMinute()
        {
            DateTime now = DateTime.Now;
            // Each inner list runs newest first: lists[0] holds the latest samples and lists[1]
            // older ones, with "N/A" at -1 as padding.
            var lists = new List<List<FPSDataEntity>>
            {
                new List<FPSDataEntity> { Sample("Game", 60, now), Sample("N/A", -1, now.AddSeconds(-3)), Sample("Game", 30, now.AddSeconds(-6)) },
                new List<FPSDataEntity> { Sample("Game", 90, now.AddSeconds(-70)), Sample("Other", 500, now.AddSeconds(-73)), Sample("Game", 10, now.AddMinutes(-11)) }
            };

            // Only the newest sample's game within its last 10 minutes counts; padding does not.
            FPSRecordProcessor.CheckCurrentAverage(lists);
            Assert.Equal("Game", FPSRecordProcessor.CurrentGame);
            // Worked: the "Game" samples within 10 minutes of the newest are 60, 30 and 90, which
            // average 60. The 10 from 11 minutes back would pull it to 47.5, while the -1 padding
            // and the "Other" 500 are left out.
            Assert.Equal(60, FPSRecordProcessor.CurrentGameAverageFps);

            // Passed by ref, so lists may refer to a different list object afterwards; the later
            // steps use whatever it leaves.
            FPSRecordProcessor.CheckContinuity(ref lists);
            FPSRecordProcessor.CalculateFPSMinList(lists);
            // The newest minute holds "Game" 60 at now and 30 at six seconds back, while 90 at 70
            // seconds back is outside it. Their average, 45, is the first per-minute point.
            Assert.Equal(45, FPSRecordProcessor.FPSRecordListsPerMin[0].RawFPS);

            // A sample a minute on adds a minute point and keeps its own value.
            lists[0].Insert(0, Sample("Game", 90, now.AddSeconds(60)));
            FPSRecordProcessor.AddMinRecordToMinList(lists);
            // The new minute point lands at index 0 of FPSRecordListsPerMin.
            Assert.Equal(60, FPSRecordProcessor.FPSRecordListsPerMin[0].RawFPS);
            Assert.Equal(90, lists[0][0].RawFPS);
        }

        [ServerFact]
        public void DumpIsWrittenThroughTheHubAndAtAStartWithDump()
        {
            // Started with -dump so that, besides the hub call, the server also writes the dump on
            // its own later.
            using (var server = new ServerProcess(Sensors, arguments: new[] { "-dump" }))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                string dump = Path.Combine(server.Folder, "hwinfo.hwt");
                var hub = connection.CreateHubProxy("ComputerHub");
                // The proxy is created before Start, as the SignalR client needs hub proxies made
                // before the connection starts. Wait blocks until the hub call has returned.
                connection.Start().Wait();
                hub.Invoke("GenerateCPUIDDump").Wait();
                // The dump lists each hardware line, then each sensor type indented by one tab and
                // each sensor with its value by two, with every line ending in CRLF.
                Assert.Contains("CPU\tTest CPU\r\n\tClock\r\n\t\tCPU Core #1\t3400\r\n\tTemperature\r\n\t\tCPU Core #1\t41\r\n", File.ReadAllText(dump));

                // -dump writes it again 25 seconds after the start, with the readings of then.
                File.WriteAllText(Path.Combine(server.Folder, "sensors.txt"), Sensors.Replace("| 41", "| 52"));
                // Only the temperature reading changes, from 41 to 52, in the file that
                // ServerProcess names in CAMV2_SENSORS_FILE.
                string text = "";
                Stopwatch wait = Stopwatch.StartNew();
                // Polls every half second for up to 40 seconds, which covers the 25-second write
                // plus the server's start. A read that hits the file mid-write raises IOException
                // and is simply retried.
                while (wait.Elapsed < TimeSpan.FromSeconds(40) && !text.Contains("CPU Core #1\t52"))
                {
                    Thread.Sleep(500);
                    try
                    {
                        text = File.ReadAllText(dump);
                    }
                    catch (IOException)
                    {
                    }
                }
                Assert.Contains("\t\tCPU Core #1\t52\r\n", text);
            }
        }

        /// <summary>
        /// setns moves only the calling thread into the namespace the descriptor refers to,
        /// returning 0 on success.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nstype);

        private static void Ip(string arguments)
        {
            // Runs ip and fails the test with its stderr on a nonzero exit. Stderr is read to the
            // end before WaitForExit so that a full pipe cannot block the child.
            using (var ip = Process.Start(new ProcessStartInfo("ip", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = ip.StandardError.ReadToEnd();
                ip.WaitForExit();
                Assert.True(ip.ExitCode == 0, "ip " + arguments + " failed: " + error);
            }
        }

        /// <summary>
        /// A UDP socket on port 2333 made inside the given namespace (from a thread moved there).
        /// </summary>
        private static UdpClient ListenIn(string netns)
        {
            UdpClient listener = null;
            // The work runs on a thread of its own because setns changes only that thread's
            // namespace. The socket it opens stays in that namespace and is used from the test
            // thread afterwards.
            var thread = new Thread(() =>
            {
                // The file under /var/run/netns is the one "ip netns add" creates; closing it
                // after setns leaves the thread in the namespace.
                using (var ns = File.OpenRead("/var/run/netns/" + netns))
                    if (setns((int)ns.SafeFileHandle.DangerousGetHandle(), 0x40000000) != 0)
                        return;
                // Binding to any address on port 2333 inside the second namespace catches
                // announcements arriving over camv2-peer.
                listener = new UdpClient(new IPEndPoint(IPAddress.Any, 2333));
            });
            thread.Start();
            // Join makes the assignment visible before it is checked; a failed setns leaves
            // listener null.
            thread.Join();
            Assert.True(listener != null, "could not listen inside namespace " + netns);
            // Receive then throws after 10 seconds instead of hanging when no announcement comes.
            listener.Client.ReceiveTimeout = 10000;
            return listener;
        }

        [SecondNamespaceFact]
        public void AnnouncementReachesAListenerOnTheSubnet()
        {
            ReceiveAnnouncement(false);
        }

        /// <summary>
        /// Before the subnet's card: a card sharing its address with another, and one whose subnet
        /// has no route, so that the first passes fail until that card is taken away.
        /// </summary>
        [SecondNamespaceFact]
        public void AnnouncementGoesOnPastSharedAddressesAndAFailedPass()
        {
            ReceiveAnnouncement(true);
        }

        private static void ReceiveAnnouncement(bool failingCards)
        {
            // The process id keeps this namespace's name apart from that of another run at the
            // same time.
            string second = "camv2-lan-" + Process.GetCurrentProcess().Id;
            Ip("netns add " + second);
            try
            {
                if (failingCards)
                {
                    // Both extra cards are veth pairs kept in this namespace with both ends up, so
                    // the server has them to try before the subnet's card.
                    Ip("link add camv2-bad type veth peer name camv2-bad-peer");
                    Ip("link add camv2-dup type veth peer name camv2-dup-peer");
                    foreach (string card in new[] { "camv2-bad", "camv2-bad-peer", "camv2-dup", "camv2-dup-peer" })
                        Ip("link set " + card + " up");
                    Ip("addr add 10.234.0.1/24 dev camv2-bad noprefixroute");
                    Ip("route del broadcast 10.234.0.255 dev camv2-bad table local");
                    // The same address on both ends of the dup pair gives two cards sharing one
                    // address.
                    Ip("addr add 10.235.0.1/24 dev camv2-dup");
                    Ip("addr add 10.235.0.1/24 dev camv2-dup-peer");
                }
                Ip("link add camv2-lan type veth peer name camv2-peer netns " + second);
                Ip("addr add 10.233.0.1/24 dev camv2-lan");
                Ip("link set camv2-lan up");
                Ip("netns exec " + second + " ip addr add 10.233.0.2/24 dev camv2-peer");
                Ip("netns exec " + second + " ip link set camv2-peer up");

                using (UdpClient listener = ListenIn(second))
                using (new ServerProcess(Sensors))
                {
                    if (failingCards)
                    {
                        // Lets the failing passes run for two seconds before the bad card is
                        // removed, after which a pass can reach the listener.
                        Thread.Sleep(2000);
                        Ip("link del camv2-bad");
                    }
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // The datagram is ASCII JSON. Its IP must be the card on the listener's
                    // subnet, and the sender address shows the datagram went out through that
                    // card.
                    JObject announcement = JObject.Parse(Encoding.ASCII.GetString(listener.Receive(ref from)));
                    Assert.Equal(Dns.GetHostName(), (string)announcement["HostName"]);
                    Assert.Equal("10.233.0.1", (string)announcement["IP"]);
                    Assert.Equal("10.233.0.1", from.Address.ToString());
                }
            }
            finally
            {
                // Deleting the namespace removes camv2-peer inside it, and with it its veth
                // partner camv2-lan.
                Ip("netns del " + second);
                if (failingCards)
                {
                    // Deleting one end of a veth pair removes both ends.
                    Ip("link del camv2-dup");
                    // camv2-bad is already gone if the test reached its own delete, so it is
                    // removed only if sysfs still lists it.
                    if (File.Exists("/sys/class/net/camv2-bad/operstate"))
                        Ip("link del camv2-bad");
                }
            }
        }
    }
}
