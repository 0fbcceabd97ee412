/*
 * Drives the liquid-cooler control pass by pass and checks what it writes and what it reads.
 * OpenCoolers sets the cooler count and the writes and reads files through settings, builds a
 * Computer and a KrakenControl, and runs the two detection calls in order. WriteFrames fills the
 * reads file. Pass clears the writes file, runs one UpdateKraken and returns the lines written.
 * In-process tests compare those lines across passes, while ServerFact tests start a server whose
 * folder holds cooler-reads.txt and cooler-writes.txt and talk to it over the SignalR hub
 * "ComputerHub".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using DataXMLRecord;
using Microsoft.AspNet.SignalR.Client;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// The liquid cooler on its stand-in (stubs/SiUSBXp): coolers opened the way the cooler loop
    /// opens them, then passes of KrakenControl.UpdateKraken; what reaches a cooler is read back
    /// from the stand-in's record of writes.
    /// </summary>
    public class CoolerTests : BasePathTest
    {
        // Fan 0x04B0 = 1200 rpm (bytes 0-1), pump 0x05DC = 1500 rpm (bytes 8-9), water 31 + 5/10 (bytes 10, 14).
        private const string Frame = "04 B0 00 00 00 00 00 00 05 DC 1F 00 00 00 05";
        /// <summary>
        /// LedLine is the first line a pass writes for Settings with blink on. Its bytes after "0
        /// 10" are 01 02 03, the Blink colour; with blink off the server test shows 0A 14 1E there,
        /// the Standard colour 10, 20, 30.
        /// </summary>
        private const string LedLine = "0 10 01 02 03 00 00 00 FF 00 00 32 02 03 01 00 01 01 00 01";

        /// <summary>
        /// Kept by OpenCoolers so a test can read each cooler's readings from
        /// _computer._aComputer.KrakenCooler after a pass.
        /// </summary>
        private HardwareDetector.Computer _computer;

        public override void Dispose()
        {
            // Removes the file at RecordFlow.DetectKrakenLedSettingPath under the base path, so a
            // later test does not find it there.
            File.Delete(Path.Combine(GlobalSettings.BasePath, RecordFlow.DetectKrakenLedSettingPath));
            base.Dispose();
        }

        private KrakenControl OpenCoolers(int count)
        {
            // These settings are set before the Computer and KrakenControl are built, so they are
            // in place when the coolers are opened; the writes and reads files sit in the test
            // folder.
            SetSetting("CAMV2_COOLER_COUNT", count.ToString());
            SetSetting("CAMV2_COOLER_WRITES", Path.Combine(_folder, "writes.txt"));
            SetSetting("CAMV2_COOLER_READS", Path.Combine(_folder, "reads.txt"));
            _computer = new HardwareDetector.Computer();
            KrakenControl control = new KrakenControl(_computer);
            // Counts the coolers first, then lets IfKrakenCountsChange act on that count, the same
            // order the cooler loop uses.
            control.GetKrakenCountsAndDynamicID();
            control.IfKrakenCountsChange();
            return control;
        }

        private void WriteFrames(params string[] frames)
        {
            // One line per cooler, in order: with two coolers and only one line, only the first
            // cooler gets a frame, as the readings test shows.
            File.WriteAllLines(Path.Combine(_folder, "reads.txt"), frames);
        }

        /// <summary>
        /// Runs one pass and gives the lines the cooler stand-in recorded during it.
        /// </summary>
        private string[] Pass(KrakenControl control, params KrakenXMLOverview[] settings)
        {
            string writes = Path.Combine(_folder, "writes.txt");
            // Truncating first means the returned lines are only this pass's writes; a pass that
            // writes nothing returns an empty array.
            File.WriteAllText(writes, "");
            control.UpdateKraken(settings.ToList());
            return File.ReadAllLines(writes);
        }

        private static KrakenXMLOverview Settings(int mode)
        {
            // The same values go in on every call, so only fields a test changes afterwards make
            // the control write again. CustomerMode holds 21 nodes: 30, 33, ... 90.
            return new KrakenXMLOverview
            {
                AutoModeTab = mode,
                Standard = new ColorRGB { R = 10, G = 20, B = 30 },
                Breathing = new ColorRGB(),
                Blink = new ColorRGB { R = 1, G = 2, B = 3 },
                HighTemperature = new ColorRGB { R = 255 },
                BlinkIsChecked = true,
                OffIsChecked = "false",
                HighTemperatureValue = 50,
                BreathingSpeedValue = 2,
                BlinkSpeedValue = 3,
                ManualRPMValue = 60,
                CustomerMode = Enumerable.Range(0, 21).Select(i => 30 + 3 * i).ToArray(),
                SpeedChangeWith = "Water",
            };
        }

        /// <summary>
        /// Each row gives the mode with its expected profile line and percent. The LED line is the
        /// same for all three rows, and the percent goes to both override lines, 0 12 and 0 13.
        /// Manual: 0x3C is ManualRPMValue 60. Custom: 0x30 = 48 = 30 + 3 × 6, which is
        /// CustomerMode[6].
        /// </summary>
        [Theory]
        // Manual: a flat profile and the manual percent.
        [InlineData(0, "0 11 02 14 3C 00 00 00 00 3C 3C 3C 3C 3C 3C", "3C")]
        // Silent: the silent table from 30 to 55 degrees; at 31.5 degrees 25%, raised to 30.
        [InlineData(1, "0 11 02 1E 23 28 2D 32 37 19 19 1E 23 37 4B", "1E")]
        // Custom (no V2 code): the custom curve; at 31.5 degrees its seventh node, 48%.
        [InlineData(3, "0 11 02 1E 23 28 2D 32 37 27 2A 2D 30 33 36", "30")]
        public void SettingsBecomeTheLedPackageTheSpeedProfileAndTheOverrides(int mode, string profile, string percent)
        {
            KrakenControl control = OpenCoolers(1);
            WriteFrames(Frame);

            // A first pass writes all four lines in this order: LED package, speed profile, then
            // the two overrides.
            Assert.Equal(new[] { LedLine, profile, "0 12 " + percent, "0 13 " + percent }, Pass(control, Settings(mode)));
        }

        [Fact]
        public void OnlyWhatChangedIsWrittenAgain()
        {
            KrakenControl control = OpenCoolers(1);
            WriteFrames(Frame);
            KrakenXMLOverview settings = Settings(0);
            Assert.Equal(4, Pass(control, settings).Length);
            // The same unchanged settings object writes nothing on the next pass.
            Assert.Empty(Pass(control, settings));

            settings.Blink = new ColorRGB { R = 7, G = 8, B = 9 };
            // Only the LED line follows a colour change, and its first 13 characters carry the new
            // blink colour 7, 8, 9.
            Assert.Equal(new[] { "0 10 07 08 09" }, Pass(control, settings).Select(a => a.Substring(0, 13)));

            settings.ManualRPMValue = 70;
            // A new manual value changes the profile and both overrides but leaves the LED line
            // alone.
            Assert.Equal(new[] { "0 11", "0 12", "0 13" }, Pass(control, settings).Select(a => a.Substring(0, 4)));

            settings.AutoModeTab = 1;
            Assert.Equal(new[] { "0 11", "0 12", "0 13" }, Pass(control, settings).Select(a => a.Substring(0, 4)));
            // A hotter cooler changes only the overrides: 56.0 degrees is 75% in the silent table.
            WriteFrames("04 B0 00 00 00 00 00 00 05 DC 38 00 00 00 00");
            Assert.Equal(new[] { "0 12 4B", "0 13 4B" }, Pass(control, settings));
            // Once the hotter frame has been acted on, a repeat pass with the same frame writes
            // nothing.
            Assert.Empty(Pass(control, settings));
        }

        [Fact]
        public void RainbowWritesTheNextColourEachPassAndItsEndWritesTheSettingsOnce()
        {
            KrakenControl control = OpenCoolers(1);
            KrakenXMLOverview settings = Settings(0);
            settings.RainbowIsChecked = true;
            // The first rainbow pass is discarded. Each of the next seven passes writes exactly
            // one LED line (Single throws otherwise), and the seven colours all differ, one of
            // them red FF 00 00.
            Pass(control, settings);

            string[] colours = Enumerable.Range(0, 7).Select(i => Pass(control, settings).Single().Substring(0, 13)).ToArray();
            Assert.Equal(7, colours.Distinct().Count());
            Assert.Contains("0 10 FF 00 00", colours);

            settings.RainbowIsChecked = false;
            // Turning rainbow off writes the full LED line for the settings once, and nothing
            // after that.
            Assert.Equal(new[] { LedLine }, Pass(control, settings));
            Assert.Empty(Pass(control, settings));
        }

        [Fact]
        public void EachCoolersFrameFillsItsReadingsAndACoolerWithoutOneKeepsThemAbsent()
        {
            KrakenControl control = OpenCoolers(2);
            WriteFrames(Frame);
            // A pass with no settings still reads the frames. Cooler 0 reads the Frame values,
            // while cooler 1, with no line, keeps -1 in all three readings.
            Pass(control);

            Kraken[] coolers = _computer._aComputer.KrakenCooler;
            Assert.Equal(new[] { 31.5, -1 }, coolers.Select(a => a.WaterTemperature));
            Assert.Equal(new[] { 1200, -1 }, coolers.Select(a => a.FanSpeed));
            Assert.Equal(new[] { 1500, -1 }, coolers.Select(a => a.PumpSpeed));
        }

        [ServerFact]
        public void CoolerSettingsFromTheHubReachTheCoolerOnceAndItsReadingsReachTheReport()
        {
            // Only the cooler count goes into the environment. The server uses cooler-reads.txt
            // and cooler-writes.txt in its own folder, and prepare writes the frame there before
            // the server starts.
            var environment = new Dictionary<string, string> { { "CAMV2_COOLER_COUNT", "1" } };
            using (var server = new ServerProcess("CPU | Test CPU | Temperature | CPU Core #1 | 41\n", environment, null,
                folder => File.WriteAllText(Path.Combine(folder, "cooler-reads.txt"), Frame + "\n")))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                MyComputer report = null;
                hub.On<MyComputer>("Report", data => report = data);
                connection.Start().Wait();
                hub.Invoke("StartReport").Wait();
                // The two seconds let the report loop run. The writes are cleared afterwards, so
                // only what follows the settings update counts.
                Thread.Sleep(2000);
                string writes = Path.Combine(server.Folder, "cooler-writes.txt");
                File.WriteAllText(writes, "");

                KrakenXMLOverview settings = Settings(0);
                settings.BlinkIsChecked = false;
                hub.Invoke("UpdateServerKrakenSetting", new List<KrakenXMLOverview> { settings }).Wait();
                // The wait lets the cooler loop run; four lines, one of each kind, show the
                // settings went out once in that time.
                Thread.Sleep(3500);

                // With blink off, the LED line carries the Standard colour 0A 14 1E (10, 20, 30)
                // and 00 where LedLine has 01; the profile and overrides are the manual ones.
                Assert.Equal(new[] { "0 10 0A 14 1E 00 00 00 FF 00 00 32 02 03 01 00 00 01 00 01",
                    "0 11 02 14 3C 00 00 00 00 3C 3C 3C 3C 3C 3C", "0 12 3C", "0 13 3C" }, File.ReadAllLines(writes));
                Assert.Equal(31.5, report.KrakenCooler[0].WaterTemperature);
                Assert.Equal(1200, report.KrakenCooler[0].FanSpeed);
                Assert.Equal(1500, report.KrakenCooler[0].PumpSpeed);
            }
        }

        [ServerFact]
        public void ACoolerWithoutAFrameRaisesNoAlertUntilItsFrameLeavesTheLimit()
        {
            // There is no prepare action, so cooler-reads.txt starts absent and the cooler has no
            // frame.
            var environment = new Dictionary<string, string> { { "CAMV2_COOLER_COUNT", "1" } };
            using (var server = new ServerProcess("CPU | Test CPU | Temperature | CPU Core #1 | 41\n", environment))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                // A new install watches the water temperature, up to 60 degrees; the readings stay -1.
                Thread.Sleep(4000);
                Assert.Empty(hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result);

                // 0x1F becomes 0x3D = 61, so the water reads 61.5, above the 60-degree limit, and
                // one KrakenWaterTemp alert is recorded with that value.
                File.WriteAllText(Path.Combine(server.Folder, "cooler-reads.txt"), Frame.Replace(" 1F ", " 3D ") + "\n");
                Thread.Sleep(3000);
                NotificationXMLStructure alert = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single();
                Assert.Equal(AlertType.KrakenWaterTemp, alert.Type);
                Assert.Equal(61.5, alert.Value);
            }
        }

        [ServerFact]
        public void APumpSpeedUnderItsSavedNotifyLimitRecordsOneAlert()
        {
            // Saved before the server starts: pump alerts on with a 2000 rpm lower limit. The
            // frame's pump speed of 1500 is under it, so the alert carries 1500 and 2000.
            var notify = new List<KrakenNotifySettingXMLStructure>
            {
                new KrakenNotifySettingXMLStructure { NameAndPort = "Kraken", PumpNotify = true, PumpRpmLowerLimit = 2000, FanRpmLowerLimit = 400, WaterTempUpperLimit = 60 }
            };
            Action<string> prepare = folder =>
            {
                File.WriteAllText(Path.Combine(folder, "cooler-reads.txt"), Frame + "\n");
                using (var file = File.Create(Path.Combine(folder, "KrakenNotificationSettings.xml")))
                    new XmlSerializer(notify.GetType()).Serialize(file, notify);
            };
            var environment = new Dictionary<string, string> { { "CAMV2_COOLER_COUNT", "1" } };
            using (new ServerProcess("CPU | Test CPU | Temperature | CPU Core #1 | 41\n", environment, null, prepare))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                // The pump check holds its alerts for its first four passes while the pump spins up.
                Thread.Sleep(9000);

                NotificationXMLStructure alert = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single();
                Assert.Equal(AlertType.KrakenPump, alert.Type);
                Assert.Equal(1500, alert.Value);
                Assert.Equal(2000, alert.LimitValue);
            }
        }
    }
}
