/*
 * Checks when hardware readings become notification records and how the server serves and saves
 * notification settings and records. In-process tests drive one NotificationXMLRecord by setting
 * limits and running check passes over hand-made snapshots, then read back the records file by
 * alert type. Because alert states are shared between instances, the constructor and Dispose reset
 * them and delete the records file around each test. Server tests start a server whose folder may
 * be prepared with XML files first, then call ComputerHub methods and check the replies, the
 * broadcasts or the files written to the server folder.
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
using MainBoard = CAMV2.Data.HardwareStructure.MainBoard;

namespace CAMV2.Tests
{
    /// <summary>
    /// Notification settings and alerts: the rules in-process (records beside the test runner, as
    /// the server keeps them beside itself), the hub jobs on a started server.
    /// </summary>
    public class NotificationTests : BasePathTest
    {
        /// <summary>
        /// A bare file name, resolved against the current directory, which is where the in-process
        /// checks write their records.
        /// </summary>
        private const string Records = "NotificationRecords.xml";
        private readonly NotificationXMLRecord _notification = new NotificationXMLRecord();

        public NotificationTests()
        {
            // File.Delete does nothing when the file is missing, so a first run starts cleanly as
            // well.
            File.Delete(Records);
            // The states are shared by every instance: a pass without readings starts each reading
            // of the notifications switched on over as in limit.
            _notification.SetAlertLimits(Settings(85));
            _notification.CheckNotifications(new MyComputer());
        }

        public override void Dispose()
        {
            // Empty settings go back into force so that a later test does not start with this
            // test's limits.
            _notification.SetAlertLimits(new NotificationSettingXMLStructure());
            File.Delete(Records);
            base.Dispose();
        }

        private static string Sensors(double cpuTemperature)
        {
            // One load line and one CPU temperature line for the server's sensors file. The
            // temperature is the only value that varies between tests.
            return "CPU | Test CPU | Load | CPU Core #1 | 25\nCPU | Test CPU | Temperature | CPU Core #1 | " + cpuTemperature + "\n";
        }

        /// <summary>
        /// Settings with only the CPU temperature and the mainboard battery notifications on.
        /// </summary>
        private static NotificationSettingXMLStructure Settings(int cpuTemperatureUpperLimit)
        {
            // The CPU limit is an upper bound and the battery limit a lower one, so one helper
            // covers alerts from both directions.
            return new NotificationSettingXMLStructure
            {
                Language = "ENGLISH",
                CpuTemperatureNotification = true,
                CpuTemperatureUpperLimit = cpuTemperatureUpperLimit,
                MainBoardVBatNotification = true,
                MainBoardVBatLowerLimit = 2.9,
            };
        }

        private static MyComputer Snapshot(double cpuTemperature, double vbat = 3.1)
        {
            return new MyComputer
            {
                CPUs = new[] { new CPU { Name = "Test CPU", Temperature = cpuTemperature } },
                MainBoard = new MainBoard { Name = "Test Board", VBat = vbat },
            };
        }

        private static List<NotificationXMLStructure> Recorded(AlertType type)
        {
            var records = new List<NotificationXMLStructure>();
            // Reads the records file into the list and keeps only the asked-for alert type, so
            // records of other types do not affect counts.
            XMLProcessHelper.LoadXMLRecord(ref records, Records, "NotificationRecords_damaged.xml");
            return records.Where(a => a.Type == type).ToList();
        }

        [Fact]
        public void AReadingIsRecordedWhenItLeavesItsLimitsNotWhileItStaysOut()
        {
            _notification.SetAlertLimits(Settings(85));
            MyComputer computer = Snapshot(90);
            // The second pass at the same out-of-limit reading must add nothing: exactly one
            // record is expected.
            _notification.CheckNotifications(computer);
            _notification.CheckNotifications(computer);
            var first = Recorded(AlertType.CpuTemperature).Single();
            Assert.Equal("Test CPU", first.Name);
            Assert.Equal(90, first.Value);
            Assert.Equal(85, first.LimitValue);
            Assert.Equal("ENGLISH", first.Language);
            Assert.Equal(1, computer.NewNotificationCounts);
            Assert.NotNull(computer.NotificationUpdateTime);

            // 85 equals the upper limit and counts as back in limits, so the later 95 is a new
            // departure and is recorded. Records come back newest first, as 95 then 90.
            computer.CPUs[0].Temperature = 85;
            _notification.CheckNotifications(computer);
            computer.CPUs[0].Temperature = 95;
            _notification.CheckNotifications(computer);
            Assert.Equal(new[] { 95.0, 90.0 }, Recorded(AlertType.CpuTemperature).Select(a => a.Value));
            // The count builds up on the same snapshot object across passes: one per new record.
            Assert.Equal(2, computer.NewNotificationCounts);
        }

        [Fact]
        public void ALowerLimitIsLeftFromBelowAndAnAbsentReadingIsNoAlert()
        {
            _notification.SetAlertLimits(Settings(85));
            // A CPU temperature of -1 gives no CPU record, while a battery at 2.5, below its 2.9
            // lower limit, is recorded with both values.
            _notification.CheckNotifications(Snapshot(-1, 2.5));
            Assert.Empty(Recorded(AlertType.CpuTemperature));
            var battery = Recorded(AlertType.MainboardVBat).Single();
            Assert.Equal(2.5, battery.Value);
            Assert.Equal(2.9, battery.LimitValue);
        }

        [Fact]
        public void ANewInstallHasAnEmptyFirstPageOfNotifications()
        {
            // The constructor deleted the records file, and its pass without readings recorded
            // nothing, so page 0 is empty.
            Assert.Empty(new Core.ComputerDataHub().GetNotifications(0));
        }

        [Fact]
        public void TheSettingsGiveTheLimitsAndSwitches()
        {
            MyComputer computer = Snapshot(90);
            _notification.SetAlertLimits(Settings(95));
            // Three passes that must record nothing: 90 under a 95 limit, the CPU switch off, and
            // all notifications disabled.
            _notification.CheckNotifications(computer);
            var off = Settings(85);
            off.CpuTemperatureNotification = false;
            _notification.SetAlertLimits(off);
            _notification.CheckNotifications(computer);
            var disabled = Settings(85);
            disabled.IsNotifyDisable = true;
            _notification.SetAlertLimits(disabled);
            _notification.CheckNotifications(computer);
            Assert.Empty(Recorded(AlertType.CpuTemperature));

            _notification.SetAlertLimits(Settings(85));
            _notification.CheckNotifications(computer);
            // New limits keep the state: a reading already out is not reported again.
            _notification.SetAlertLimits(Settings(80));
            _notification.CheckNotifications(computer);
            Assert.Single(Recorded(AlertType.CpuTemperature));
        }

        [Fact]
        public void ARegisteredCheckRunsEachPassWithItsLimitInForce()
        {
            var detector = new HardwareDetector.Computer();
            // The cooler carries its own switch and upper limit of 50. The record is expected to
            // carry 50, not the 40 passed when the check was registered.
            var cooler = new Kraken { Name = "Test Cooler", WaterTemperature = 45, WaterTempNotification = true, WaterTempNotifyUpperLimit = 50 };
            detector._aComputer.KrakenCooler = new[] { cooler };
            try
            {
                _notification.SetAlertLimits(new NotificationSettingXMLStructure());
                new KrakenControl(detector).AddWaterTempNotification(40);
                // At 45 the water is under the cooler's limit of 50, although above 40, and no
                // record is expected.
                _notification.CheckNotifications(detector._aComputer);
                Assert.Empty(Recorded(AlertType.KrakenWaterTemp));
                cooler.WaterTemperature = 55;
                _notification.CheckNotifications(detector._aComputer);
                _notification.CheckNotifications(detector._aComputer);
                var record = Recorded(AlertType.KrakenWaterTemp).Single();
                Assert.Equal("Test Cooler", record.Name);
                Assert.Equal(50, record.LimitValue);
            }
            finally
            {
                // Leaves the detector's computer with no cooler whatever the assertions did.
                detector._aComputer.KrakenCooler = new Kraken[0];
            }
        }

        [Fact]
        public void ClearingLeavesOnlyTheRecordOfTheClearing()
        {
            _notification.SetAlertLimits(Settings(85));
            _notification.CheckNotifications(Snapshot(90));
            var cleared = new List<NotificationXMLStructure>();
            // Called with an empty list; afterwards the file is expected to hold the clearing
            // record and no CPU record.
            _notification.AddRecordOfClearAllNotifications(ref cleared);
            Assert.Empty(Recorded(AlertType.CpuTemperature));
            Assert.Single(Recorded(AlertType.ClearNotifications));
        }

        [ServerFact]
        public void ANewInstallGivesTheDefaultsAndRecordsOneAlertForAHotCpu()
        {
            using (new ServerProcess(Sensors(90)))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                // A server with no settings file is expected to give these defaults, with the CPU
                // limit at 85, so the 90-degree sensors line is an alert.
                var settings = hub.Invoke<NotificationSettingXMLStructure>("GetNotificationSettings").Result;
                Assert.Equal("ENGLISH", settings.Language);
                Assert.True(settings.CpuTemperatureNotification);
                Assert.Equal(85, settings.CpuTemperatureUpperLimit);

                var reports = new List<MyComputer>();
                hub.On<MyComputer>("Report", report => { lock (reports) reports.Add(report); });
                hub.Invoke("StartReport").Wait();
                // Gives the report loop time for several passes; a single record still shows that
                // the reading stays out without being recorded again.
                Thread.Sleep(4000);
                Assert.Equal(1, hub.Invoke<int>("GetListCountsOfNotification").Result);
                var alert = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single();
                Assert.Equal(AlertType.CpuTemperature, alert.Type);
                Assert.Equal(90, alert.Value);
                // Reports arrive on the client's own threads, so the list is read under the same
                // lock the handler uses.
                lock (reports)
                    Assert.Equal(1, reports.Last().NewNotificationCounts);
            }
        }

        [ServerFact]
        public void NotificationsArePagedByThirtyAndSavedWithARecordOfTheClearing()
        {
            // 65 records with values 0 to 64 mark their positions, so the pages can be checked by
            // value.
            var saved = Enumerable.Range(0, 65).Select(a => new NotificationXMLStructure { Type = AlertType.RamLoad, Value = a }).ToList();
            Action<string> prepare = folder => WriteXml(Path.Combine(folder, Records), saved);
            using (new ServerProcess(Sensors(40), prepare: prepare))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                // 65 records make three pages of 30, 30 and 5.
                Assert.Equal(3, hub.Invoke<int>("GetListCountsOfNotification").Result);
                Assert.Equal(Enumerable.Range(30, 30).Select(a => (double)a), hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 1).Result.Select(a => a.Value));
                Assert.Equal(5, hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 2).Result.Count);
                // A page past the end is expected to return the 5 records of the last page.
                Assert.Equal(5, hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 7).Result.Count);

                hub.Invoke("SaveNotificationRecords", saved.Take(2).ToList()).Wait();
                var page = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result;
                // Saving two records is expected to put a clearing record first, ahead of the two
                // saved ones.
                Assert.Equal(new[] { AlertType.ClearNotifications, AlertType.RamLoad, AlertType.RamLoad }, page.Select(a => a.Type).ToArray());
            }
        }

        [ServerFact]
        public void GridAndKrakenNotificationSettingsFilesReachTheClients()
        {
            Action<string> prepare = folder =>
            {
                WriteXml(Path.Combine(folder, "GridNotificationSettings.xml"), new List<GridNotifySettingXMLStructure> { new GridNotifySettingXMLStructure { NameAndPort = "Grid_COM3", WattUpperLimit = 25 } });
                WriteXml(Path.Combine(folder, "KrakenNotificationSettings.xml"), new List<KrakenNotifySettingXMLStructure> { new KrakenNotifySettingXMLStructure { NameAndPort = "Kraken_COM4", WaterTempUpperLimit = 45.5 } });
            };
            using (new ServerProcess(Sensors(40), prepare: prepare))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                // Handlers are registered on the proxy before the connection starts, as the
                // SignalR client needs for proxy events, so early broadcasts are not lost.
                IHubProxy hub = connection.CreateHubProxy("ComputerHub");
                var grid = new List<List<GridNotifySettingXMLStructure>>();
                var kraken = new List<List<KrakenNotifySettingXMLStructure>>();
                hub.On<List<GridNotifySettingXMLStructure>>("BoardcastGridNotificationSettings", a => { lock (grid) grid.Add(a); });
                hub.On<List<KrakenNotifySettingXMLStructure>>("BoardcastKrakenNotificationSettings", a => { lock (kraken) kraken.Add(a); });
                connection.Start().Wait();
                hub.Invoke("StartReport").Wait();
                // The last broadcast each list received is checked, so the waits only need to
                // cover one report pass.
                Thread.Sleep(2500);
                lock (grid)
                    Assert.Equal(25, grid.Last().Single(a => a.NameAndPort == "Grid_COM3").WattUpperLimit);
                lock (kraken)
                    Assert.Equal(45.5, kraken.Last().Single(a => a.NameAndPort == "Kraken_COM4").WaterTempUpperLimit);
            }
        }

        private static void WriteXml<T>(string path, T value)
        {
            // Writes value as XML and replaces any file already at the path; the server tests use
            // it to prepare files before start.
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(T)).Serialize(writer, value);
        }

        [ServerFact]
        public void SetNotificationSettingsSavesTheSettingsAndPutsTheirLimitsInForce()
        {
            using (new ServerProcess(Sensors(80)))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                var settings = hub.Invoke<NotificationSettingXMLStructure>("GetNotificationSettings").Result;
                settings.CpuTemperatureUpperLimit = 75;
                // Sensors read 80, which is under the default 85, so an alert can only come from
                // the new limit of 75 once it is in force.
                hub.Invoke("SetNotificationSettings", settings).Wait();
                Thread.Sleep(2500);
                Assert.Equal(75, hub.Invoke<NotificationSettingXMLStructure>("GetNotificationSettings").Result.CpuTemperatureUpperLimit);
                var alert = hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single();
                // The single record carries the limit in force when it was made.
                Assert.Equal(75, alert.LimitValue);
            }
        }

        [ServerFact]
        public void ClearAllEmptiesTheListAndRecordsTheClearing()
        {
            Action<string> prepare = folder => WriteXml(Path.Combine(folder, Records),
                Enumerable.Range(0, 40).Select(a => new NotificationXMLStructure { Type = AlertType.RamLoad }).ToList());
            using (new ServerProcess(Sensors(40), prepare: prepare))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                var settings = hub.Invoke<NotificationSettingXMLStructure>("GetNotificationSettings").Result;
                settings.ClearAllNotification = true;
                // The clear flag works as a one-off command: the 40 saved records give way to one
                // clearing record, and the flag reads back false.
                hub.Invoke("SetNotificationSettings", settings).Wait();
                Assert.Equal(AlertType.ClearNotifications, hub.Invoke<List<NotificationXMLStructure>>("GetNotifications", 0).Result.Single().Type);
                Assert.False(hub.Invoke<NotificationSettingXMLStructure>("GetNotificationSettings").Result.ClearAllNotification);
            }
        }

        [ServerFact]
        public void GridAndKrakenNotificationSettingsAreSavedToTheirFiles()
        {
            using (var server = new ServerProcess(Sensors(40)))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                IHubProxy hub = ServerProcess.Connect(connection);
                hub.Invoke("SetGridNotificationSettings", new List<GridNotifySettingXMLStructure> { new GridNotifySettingXMLStructure { NameAndPort = "Grid_COM3", WattUpperLimit = 25 } }).Wait();
                hub.Invoke("SetKrakenNotificationSettings", new List<KrakenNotifySettingXMLStructure> { new KrakenNotifySettingXMLStructure { NameAndPort = "Kraken_COM4", WaterTempUpperLimit = 45.5 } }).Wait();
                // Reads the files the server wrote to its folder directly, to check that the hub
                // calls saved them and did not only keep them in memory.
                var grid = (List<GridNotifySettingXMLStructure>)new XmlSerializer(typeof(List<GridNotifySettingXMLStructure>)).Deserialize(new StringReader(File.ReadAllText(Path.Combine(server.Folder, "GridNotificationSettings.xml"))));
                var kraken = (List<KrakenNotifySettingXMLStructure>)new XmlSerializer(typeof(List<KrakenNotifySettingXMLStructure>)).Deserialize(new StringReader(File.ReadAllText(Path.Combine(server.Folder, "KrakenNotificationSettings.xml"))));
                Assert.Equal(25, grid.Single().WattUpperLimit);
                Assert.Equal(45.5, kraken.Single().WaterTempUpperLimit);
            }
        }
    }
}
