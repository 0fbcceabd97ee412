/*
 * Checks the fan hub control GridControl, both directly and through a server process. The
 * constructor names one product "Grid" on COM3 and points the frames and readings files into the
 * test folder. SetSettingsToFanSpeed followed by WriteFanSpeedIfChanged turns settings into lines
 * "COM3 02 channel percent". GetReadings fills GridFanHub from the readings file.
 * SetGridNotifySetting, AddGridNotification and NotificationXMLRecord.CheckNotifications turn
 * readings outside their limits into recorded alerts. Server tests pass the same settings through
 * SerialEnvironment, so the server uses the same files.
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
using Microsoft.AspNet.SignalR.Client;
using Xunit;
using AlertType = DataXMLRecord.AlertType;
using NotificationXMLStructure = DataXMLRecord.NotificationXMLStructure;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// The fan hub: GridControl on the MyProtocol stand-in, with one hub "Grid" on COM3 whose
    /// answers come from a readings file and whose written frames land in a frames file.
    /// </summary>
    public class FanHubTests : BasePathTest
    {
        /// <summary>
        /// A single CPU temperature of 62, which the CPU-following modes use.
        /// </summary>
        private const string Sensors = "CPU | Test CPU | Temperature | CPU Core #1 | 62\n";

        // Input 12.00 V at 1.5 A; fan 1 at 1200 RPM, 12.00 V, 0.2 A.
        private const string Readings =
            "COM3 | 01 00 | 00 00 04 B0 05 DC\n" +
            "COM3 | 01 01 | 04 B0 04 B0 00 C8\n";

        public FanHubTests()
        {
            SetSetting("CAMV2_SERIAL_PRODUCTS", "Grid=COM3");
            SetSetting("CAMV2_SERIAL_FRAMES_FILE", Path.Combine(_folder, "frames.txt"));
            SetSetting("CAMV2_SERIAL_READINGS_FILE", Path.Combine(_folder, "readings.txt"));
        }

        private string[] Frames()
        {
            string path = Path.Combine(_folder, "frames.txt");
            // A missing file means nothing was ever written, so it reads as no frames.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        /// <summary>
        /// The settings of this test's stand-in files, for the server it starts.
        /// </summary>
        private static Dictionary<string, string> SerialEnvironment()
        {
            // Copies the values the constructor set into the server's environment, so the server
            // writes to and reads from this test's files.
            return new[] { "CAMV2_SERIAL_PRODUCTS", "CAMV2_SERIAL_FRAMES_FILE", "CAMV2_SERIAL_READINGS_FILE" }
                .ToDictionary(name => name, name => Environment.GetEnvironmentVariable(name));
        }

        private static GridXMLOverview Setting(int[] modes, int[] manual, string follow)
        {
            // The followed source is repeated once per channel, so every channel in modes follows
            // the same one.
            return new GridXMLOverview
            {
                NameAndPort = "Grid",
                ChannelModeIndex = modes,
                V2ManualRPMValue = manual,
                ChannelSpeedChangeWith = Enumerable.Repeat(follow, modes.Length).ToArray()
            };
        }

        private static HardwareDetector.Computer Computer(double cpuTemperature, double gpuTemperature)
        {
            var computer = new HardwareDetector.Computer();
            // The CPU reads 62, the first GPU 37 and the second GPU -1; a GPU-following mode
            // leaves the -1 out.
            computer._aComputer.CPUs = new[] { new CPU { Temperature = cpuTemperature } };
            computer._aComputer.GPUs = new[] { new GPU { Temperature = gpuTemperature }, new GPU { Temperature = -1 } };
            return computer;
        }

        [ServerFact]
        public void FanSpeedSettingReachesTheHubOnce()
        {
            using (new ServerProcess(Sensors, SerialEnvironment()))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                var setting = Setting(new[] { 0 }, new[] { 40 }, "CPU");
                hub.Invoke("UpdateServerGridSetting", new List<GridXMLOverview> { setting }).Wait();
                Thread.Sleep(3500);

                // 0x28 = 40, the manual value, on channel 01. A single line after 3.5 s of server
                // passes shows it was sent once.
                Assert.Equal(new[] { "COM3 02 01 28" }, Frames());
            }
        }

        [ServerFact]
        public void HubReadingsAppearInTheReport()
        {
            File.WriteAllText(Path.Combine(_folder, "readings.txt"), Readings);
            using (new ServerProcess(Sensors, SerialEnvironment()))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                MyComputer report = null;
                hub.On<MyComputer>("Report", a => report = a);
                connection.Start().Wait();
                hub.Invoke("StartReport").Wait();
                Thread.Sleep(3000);

                GridPlus grid = report.GridFanHub.Single();
                Assert.Equal(1200, grid.RPM[1]);
                Assert.Equal(12.0, grid.ChannelDCVoltage[0]);
                // The input draws 12 V × 1.5 A = 18 W.
                Assert.Equal(18.0, grid.Watt[0]);
            }
        }

        /// <summary>
        /// Voltage alert on, between 11 and 12.6 V.
        /// </summary>
        private static GridNotifySettingXMLStructure VoltageAlert()
        {
            return new GridNotifySettingXMLStructure { NameAndPort = "Grid", VoltageNotify = true, VoltageLowerLimit = 11, VoltageUpperLimit = 12.6 };
        }

        [ServerFact]
        public void VoltageOutsideItsLimitsRecordsOneAlert()
        {
            // The hub's input at 10.00 V.
            File.WriteAllText(Path.Combine(_folder, "readings.txt"), "COM3 | 01 00 | 00 00 03 E8 05 DC\n");
            // prepare runs on the server folder before the server starts and saves the
            // VoltageAlert limits there.
            Action<string> prepare = folder =>
            {
                using (var writer = new StreamWriter(Path.Combine(folder, "GridNotificationSettings.xml")))
                    new XmlSerializer(typeof(List<GridNotifySettingXMLStructure>)).Serialize(writer, new List<GridNotifySettingXMLStructure> { VoltageAlert() });
            };
            using (new ServerProcess(Sensors, SerialEnvironment(), prepare: prepare))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                Thread.Sleep(4000);

                var alert = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single();
                // 10 V lies under the 11 V lower limit, so the alert reports that limit as
                // LimitValue.
                Assert.Equal((AlertType.GridVoltageRange, "Grid", 10.0, 11.0), (alert.Type, alert.Name, alert.Value, alert.LimitValue));
            }
        }

        /// <summary>
        /// Each row gives the mode, the followed source and the percent expected on channel 2,
        /// written as two hex digits: 40 → 28, 65 → 41, 90 → 5A, 55 → 37.
        /// </summary>
        [Theory]
        [InlineData(0, "CPU", 40)]   // manual: its own value
        [InlineData(1, "CPU", 65)]   // silent at the CPU's 62 degrees
        [InlineData(2, "CPU", 90)]   // performance at 62 degrees
        [InlineData(2, "GPU", 55)]   // performance at the GPU's 37 degrees (the -1 left out)
        public void ChannelModeGivesTheFrameOfItsSpeed(int mode, string follow, int percent)
        {
            var control = new GridControl(Computer(62, 37));
            // Channel 1 gets mode 3, and channel 2 gets the row's mode with a manual value of 40.
            control.SetSettingsToFanSpeed(new List<GridXMLOverview> { Setting(new[] { 3, mode }, new[] { 0, 40 }, follow) });
            control.WriteFanSpeedIfChanged();

            // Fan 1's mode 3 is none of the three: nothing is written for it.
            Assert.Equal(new[] { "COM3 02 02 " + percent.ToString("X2") }, Frames());
        }

        [Fact]
        public void SpeedIsWrittenOnlyWhenItChanges()
        {
            var control = new GridControl(Computer(62, 37));
            var settings = new List<GridXMLOverview> { Setting(new[] { 0 }, new[] { 40 }, "CPU") };
            // Three passes with the same settings give one frame. The later 120 gives 0x64, i.e.
            // 100.
            for (int pass = 0; pass < 3; pass++)
            {
                control.SetSettingsToFanSpeed(settings);
                control.WriteFanSpeedIfChanged();
            }
            settings[0].V2ManualRPMValue = new[] { 120 };
            control.SetSettingsToFanSpeed(settings);
            control.WriteFanSpeedIfChanged();

            Assert.Equal(new[] { "COM3 02 01 28", "COM3 02 01 64" }, Frames());
        }

        [Fact]
        public void NotifySettingMapsOntoTheHubsLimits()
        {
            var computer = Computer(62, 37);
            // Fan2Notify and Fan6Notify land at indexes 1 and 5 of the six-entry channel arrays,
            // with their limits; the other entries stay false and 0.
            new GridControl(computer).SetGridNotifySetting(new GridNotifySettingXMLStructure
            {
                WattNotify = true, WattUpperLimit = 25,
                VoltageNotify = true, VoltageLowerLimit = 11, VoltageUpperLimit = 12.6,
                Fan2Notify = true, Fan6Notify = true, RpmLowerLimit2 = 300, RpmLowerLimit6 = 600
            }, 0);

            GridPlus grid = computer._aComputer.GridFanHub[0];
            Assert.Equal((true, 25.0), (grid.WattNotification, grid.WattNotifyUpperLimit));
            Assert.Equal((true, 11.0, 12.6), (grid.VoltageNotification, grid.VoltageNotifyLowerLimit, grid.VoltageNotifyUpperLimit));
            Assert.Equal(new[] { false, true, false, false, false, true }, grid.ChannelFanNotification);
            Assert.Equal(new[] { 0, 300, 0, 0, 0, 600 }, grid.RpmNotifyLowerLimit);
        }

        [Fact]
        public void ReadingsFillEachChannelAndSilentChannelsReadAsNotConnected()
        {
            File.WriteAllText(Path.Combine(_folder, "readings.txt"), Readings);
            var computer = Computer(62, 37);
            var control = new GridControl(computer);
            // Each array has seven entries: index 0 is the input and 1 to 6 are the fans. Entry 0
            // gives 12 V × 1.5 A = 18 W and entry 1 gives 12 V × 0.2 A = 2.4 W. Channels with no
            // line read as not connected and 0.
            control.GetReadings();

            GridPlus grid = computer._aComputer.GridFanHub.Single();
            Assert.Equal(new[] { true, true, false, false, false, false, false }, grid.IsChannelConnected);
            Assert.Equal(new[] { 0, 1200, 0, 0, 0, 0, 0 }, grid.RPM);
            Assert.Equal(new[] { 12.0, 12.0, 0, 0, 0, 0, 0 }, grid.ChannelDCVoltage);
            Assert.Equal(new[] { 1.5, 0.2, 0, 0, 0, 0, 0 }, grid.DCAmpere);
            Assert.Equal(new[] { 18.0, 2.4, 0, 0, 0, 0, 0 }, grid.Watt);
        }

        [Fact]
        public void VoltageAlertIsCheckedOnlyWhenOnAndReadFromTheHub()
        {
            string readings = Path.Combine(_folder, "readings.txt");
            var computer = Computer(62, 37);
            var control = new GridControl(computer);
            var notification = new NotificationXMLRecord();
            // Loads NotificationRecords.xml from the current folder and keeps only voltage alerts.
            Func<List<NotificationXMLStructure>> recorded = () =>
            {
                var records = new List<NotificationXMLStructure>();
                XMLProcessHelper.LoadXMLRecord(ref records, "NotificationRecords.xml", "NotificationRecords_damaged.xml");
                return records.Where(a => a.Type == AlertType.GridVoltageRange).ToList();
            };
            Action<string> pass = answer =>
            {
                // Each pass writes the input's answer, reads it back and runs the alert check
                // once.
                File.WriteAllText(readings, answer == null ? "" : "COM3 | 01 00 | 00 00 " + answer + " 05 DC\n");
                control.GetReadings();
                notification.CheckNotifications(computer._aComputer);
            };
            // Starting with no record file means Single counts only alerts from this test.
            File.Delete("NotificationRecords.xml");
            try
            {
                control.SetGridNotifySetting(VoltageAlert(), 0);
                control.AddGridNotification();
                pass("04 B0");   // 12 V
                pass("03 E8");   // 10 V
                pass("03 E8");
                // Two passes at 10 V record one alert, not two: staying out of range adds nothing
                // more.
                Assert.Single(recorded());

                pass("04 B0");
                pass(null);      // no reading (0 V): not checked
                computer._aComputer.GridFanHub[0].VoltageNotification = false;
                pass("05 14");   // 13 V, alert off
                // Back to 12 V, then no reading, then 13 V with the alert off: still only the one
                // record.
                Assert.Single(recorded());
            }
            finally
            {
                // The check stays registered for the test run: leave it no hub to check.
                computer._aComputer.GridFanHub = new GridPlus[0];
                File.Delete("NotificationRecords.xml");
            }
        }
    }
}
