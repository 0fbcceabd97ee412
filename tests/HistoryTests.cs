/*
 * Checks how graph points are stored and how the minute, hour, month and year lists are built from
 * them. Point builds a GraphXMLStructure from empty data with chosen CPU temperatures and a chosen
 * time. Store writes points newest first into one XML file per month. AssertPeriods checks a
 * returned list against the per-period averages of the stored points. Server tests store points in
 * the server folder before start and read the lists over the hub and over HTTP; the other tests
 * call GraphXMLRecord, CheckIfDataContiuous and the storage provider directly on files under the
 * base path, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// History: the graph points stored a minute apart in GraphXMLfile{Y}y{M}m.xml and the minute,
    /// hour, day and year lists built from them.
    /// </summary>
    public class HistoryTests : BasePathTest
    {
        /// <summary>
        /// One core at 25% load and 41 degrees, and memory at 41.5%, the values the server's own
        /// points then carry.
        /// </summary>
        const string Sensors = "CPU | Test CPU | Load | CPU Core #1 | 25\nCPU | Test CPU | Temperature | CPU Core #1 | 41\nRAM | Test Memory | Load | Memory | 41.5\n";

        public override void Dispose()
        {
            foreach (string file in Directory.GetFiles(GlobalSettings.BasePath, "GraphXMLfile*"))
                File.Delete(file);
            base.Dispose();
        }

        /// <summary>
        /// A stored point as the server stores it, with one CPU per given temperature (its load is
        /// the temperature less 20).
        /// </summary>
        private static GraphXMLStructure Point(DateTime time, params double[] temperatures)
        {
            MyComputer data = EmptyData.BuildEmptyData();
            CPU template = data.CPUs[0];
            // The empty data's first CPU is the template, and each temperature gets its own deep
            // clone of it.
            data.CPUs = temperatures.Select(temperature => { CPU cpu = template.DeepClone(); cpu.Temperature = temperature; cpu.Load = temperature - 20; return cpu; }).ToArray();
            GraphXMLStructure point = new GraphXMLStructure();
            TransferRecordAndData.TransferDataToGraphRecord(ref point, data);
            // The time is set after the transfer, so it replaces whatever time the transfer gave.
            point.NowTime.Year = time.Year;
            point.NowTime.Month = time.Month;
            point.NowTime.Day = time.Day;
            point.NowTime.Hour = time.Hour;
            point.NowTime.Minute = time.Minute;
            point.NowTime.Second = time.Second;
            return point;
        }

        private static DateTime Time(GraphXMLStructure point)
        {
            return new DateTime(point.NowTime.Year, point.NowTime.Month, point.NowTime.Day, point.NowTime.Hour, point.NowTime.Minute, point.NowTime.Second);
        }

        private static string MonthFile(DateTime time)
        {
            // The month has no leading zero, e.g. a March point of year Y goes to
            // GraphXMLfileYy3m.xml.
            return "GraphXMLfile" + time.Year + "y" + time.Month + "m.xml";
        }

        /// <summary>
        /// Writes the points into their month files in the folder, newest first as the server does.
        /// </summary>
        private static void Store(string folder, IEnumerable<GraphXMLStructure> points)
        {
            // Ordering newest first before grouping keeps each month file newest first too.
            foreach (var month in points.OrderByDescending(Time).GroupBy(point => MonthFile(Time(point))))
            {
                using (var writer = new StreamWriter(Path.Combine(folder, month.Key)))
                    new XmlSerializer(typeof(List<GraphXMLStructure>)).Serialize(writer, month.ToList());
            }
        }

        private static DateTime HourOf(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
        }

        private static DateTime MinuteOf(DateTime time)
        {
            // Truncates to the hour and adds the minutes back, which drops the seconds.
            return HourOf(time).AddMinutes(time.Minute);
        }

        /// <summary>
        /// The list holds count consecutive periods, the current one first; a period with stored
        /// points reads their averages (stored to two decimals), any other is a no-data point.
        /// </summary>
        private static void AssertPeriods(List<GraphXMLStructure> list, int count, Func<DateTime, DateTime> periodOf, Func<DateTime, int, DateTime> step, List<GraphXMLStructure> stored)
        {
            Assert.Equal(count, list.Count);
            // The first period must be the one holding the current time.
            Assert.Equal(periodOf(DateTime.Now), Time(list[0]));
            for (int index = 0; index < count; index++)
            {
                Assert.Equal(step(Time(list[0]), -index), Time(list[index]));
                var inPeriod = stored.Where(point => periodOf(Time(point)) == Time(list[index])).ToList();
                if (inPeriod.Count > 0)
                {
                    // The comparison uses two-decimal precision because stored averages keep two
                    // decimals.
                    Assert.Equal(inPeriod.Average(point => point.NowTime.Cpus[0].Temperature), list[index].NowTime.Cpus[0].Temperature, 2);
                    Assert.Equal(inPeriod.Average(point => point.NowTime.Cpus[0].Load), list[index].NowTime.Cpus[0].Load, 2);
                }
                else
                {
                    Assert.Equal("N/A", list[index].NowTime.Cpus[0].Name);
                    Assert.Equal(-1, list[index].NowTime.Cpus[0].Temperature);
                }
            }
        }

        [ServerFact]
        public void HourMonthAndYearListsAverageTheStoredPointsAndMarkTheGaps()
        {
            DateTime now = DateTime.Now;
            // Noon keeps the day-offset points in the middle of their day whatever the time is
            // now.
            DateTime today = now.Date.AddHours(12);
            // Hour -2 holds 40 and 43 (average 41.5) and hour -5 holds 50. The -30 h point falls
            // outside the 24 hours but inside 30 days. The -100 and -340 day points appear only in
            // the year list, with the -340 day pair averaging 20.5.
            var stored = new List<GraphXMLStructure>
            {
                Point(HourOf(now.AddHours(-2)).AddMinutes(10), 40),
                Point(HourOf(now.AddHours(-2)).AddMinutes(20), 43),
                Point(HourOf(now.AddHours(-5)).AddMinutes(30), 50),
                Point(HourOf(now.AddHours(-30)).AddMinutes(5), 60),
                Point(today.AddDays(-100), 30),
                Point(today.AddDays(-340), 20),
                Point(today.AddDays(-340).AddMinutes(1), 21)
            };
            Func<DateTime, int, DateTime> hours = (time, count) => time.AddHours(count);
            Func<DateTime, int, DateTime> days = (time, count) => time.AddDays(count);

            using (new ServerProcess(Sensors, prepare: folder => Store(folder, stored)))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();

                AssertPeriods(hub.Invoke<List<GraphXMLStructure>>("GetHourList").Result, 24, HourOf, hours, stored);
                // The HTTP GET route has to give the same list as the hub call.
                AssertPeriods(JsonConvert.DeserializeObject<List<GraphXMLStructure>>(ServerProcess.Get("GetHourList")), 24, HourOf, hours, stored);
                AssertPeriods(hub.Invoke<List<GraphXMLStructure>>("GetMonthList").Result, 30, time => time.Date, days, stored);
                AssertPeriods(JsonConvert.DeserializeObject<List<GraphXMLStructure>>(ServerProcess.Get("GetMonthList")), 30, time => time.Date, days, stored);

                var pages = new List<List<GraphXMLStructure>>();
                for (int page = 0; page < 12; page++)
                    pages.Add(hub.Invoke<List<GraphXMLStructure>>("GetYearList", page, page == 0).Result);
                // Twelve pages: eleven of 30 days and a last one of 35, 365 days in all, newest
                // page first.
                Assert.Equal(Enumerable.Repeat(30, 11).Concat(new[] { 35 }), pages.Select(page => page.Count));
                AssertPeriods(pages.SelectMany(page => page).ToList(), 365, time => time.Date, days, stored);
                var lastPage = JsonConvert.DeserializeObject<List<GraphXMLStructure>>(ServerProcess.Get("GetYearList?p0=11&p1=true"));
                // Page 11 starts at day 330, so its index 10 is day 340, where 20 and 21 average
                // 20.5.
                Assert.Equal(20.5, lastPage[10].NowTime.Cpus[0].Temperature);
            }
        }

        [ServerFact]
        public void EveryMinuteTheServerStoresAPointAndPutsTheSnapshotFirstInTheMinuteList()
        {
            MyComputer earlier = EmptyData.BuildEmptyData();
            earlier.CPUs[0].Name = "Earlier CPU";
            earlier.LastUpdateTime = DateTime.Now.AddMinutes(-3);

            // prepare seeds the minute history with one snapshot three minutes old.
            using (var server = new ServerProcess(Sensors, prepare: folder => File.WriteAllText(Path.Combine(folder, "DataHistory-Minute.json"), JsonConvert.SerializeObject(new List<MyComputer> { earlier }))))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                string pointFile = Path.Combine(server.Folder, MonthFile(DateTime.Now));
                // Waits up to 80 s for this month's point file to appear, then 2 s more.
                for (int wait = 0; wait < 80 && !File.Exists(pointFile); wait++)
                    Thread.Sleep(1000);
                Thread.Sleep(2000);

                MyComputer latest = hub.Invoke<MyComputer>("GetMinuteList", 0, true).Result;
                Assert.Equal("Test CPU", latest.CPUs[0].Name);
                Assert.Equal(41, latest.CPUs[0].Temperature);
                Assert.InRange(DateTime.Now - latest.LastUpdateTime, TimeSpan.Zero, TimeSpan.FromSeconds(10));

                var minutes = JsonConvert.DeserializeObject<List<MyComputer>>(File.ReadAllText(Path.Combine(server.Folder, "DataHistory-Minute.json")));
                Assert.Equal(60, minutes.Count);
                // Whole minutes between the two snapshots' minutes, e.g. 10:05 and 10:02 give 3;
                // the earlier snapshot has to sit at that index.
                int earlierIndex = (int)(MinuteOf(latest.LastUpdateTime) - MinuteOf(earlier.LastUpdateTime)).TotalMinutes;
                Assert.Equal("Test CPU", minutes[0].CPUs[0].Name);
                Assert.Equal("Earlier CPU", minutes[earlierIndex].CPUs[0].Name);
                // Every other slot holds an N/A snapshot.
                Assert.All(minutes.Skip(1).Where((data, index) => index + 1 != earlierIndex), data => Assert.Equal("N/A", data.CPUs[0].Name));

                GraphXMLStructure thisHour = hub.Invoke<List<GraphXMLStructure>>("GetHourList").Result[0];
                // The current hour's first point carries the sensors' values.
                Assert.Equal(41, thisHour.NowTime.Cpus[0].Temperature);
                Assert.Equal(25, thisHour.NowTime.Cpus[0].Load);
                Assert.Equal(41.5, thisHour.NowTime.Ram.Load);
            }
        }

        [Fact]
        public void AnHourPointAveragesEachReadingOverThePointsThatHaveIt()
        {
            DateTime hour = HourOf(DateTime.Now.AddHours(-1));
            // The first point has two CPUs, 40 and 60, and the second has one, 50. CPU 0 averages
            // 45 over both, CPU 1 keeps 60 from the only point that has it, and RAM load is (30 +
            // 50) / 2 = 40.
            GraphXMLStructure[] points = { Point(hour.AddMinutes(2), 40, 60), Point(hour.AddMinutes(1), 50) };
            // Points of a PC with two memory modules.
            points[0].NowTime.Ram.Slot = points[1].NowTime.Ram.Slot = 2;
            points[0].NowTime.Ram.Load = 30;
            points[1].NowTime.Ram.Load = 50;
            Store(GlobalSettings.BasePath, points);
            var list = new List<GraphXMLStructure>();

            new GraphXMLRecord().GetPeriodPoints("Hour", 24, list, null);

            GraphXMLStructure point = Assert.Single(list);
            Assert.Equal(hour, Time(point));
            Assert.Equal(new[] { 45.0, 60.0 }, point.NowTime.Cpus.Select(cpu => cpu.Temperature));
            Assert.Equal(40, point.NowTime.Ram.Load);
        }

        [Fact]
        public void NoDataPointsCompleteAListToItsPeriodsAndOlderPointsLeaveIt()
        {
            DateTime hour = HourOf(DateTime.Now);
            var list = new List<GraphXMLStructure> { Point(hour.AddHours(-3), 70), Point(hour.AddHours(-30), 80) };

            // Fills 24 hourly slots from the current hour down: the -3 h point lands at index 3,
            // the -30 h point falls outside and is removed, and every other slot reads -1.
            new GraphXMLRecord().InsertNoDataPoint(list, "Hour", 24, null);

            Assert.Equal(Enumerable.Range(0, 24).Select(index => hour.AddHours(-index)), list.Select(Time));
            Assert.Equal(Enumerable.Range(0, 24).Select(index => index == 3 ? 70.0 : -1), list.Select(point => point.NowTime.Cpus[0].Temperature));
        }

        [Fact]
        public void ClearingOldRawDataKeepsTheYearListsDaysOnly()
        {
            // Taken as the oldest day the year list keeps, 364 days back.
            DateTime oldest = DateTime.Now.Date.AddDays(-364);
            // The points from now and from oldest + 1 h stay. The one at oldest − 1 min is one
            // minute too old and goes, and the one a month earlier loses its whole file.
            Store(GlobalSettings.BasePath, new[]
            {
                Point(DateTime.Now, 41),
                Point(oldest.AddHours(1), 42),
                Point(oldest.AddMinutes(-1), 43),
                Point(oldest.AddMonths(-1), 44)
            });

            new GraphXMLRecord().ClearOldRawData();

            var left = Directory.GetFiles(GlobalSettings.BasePath, "GraphXMLfile*").Select(Path.GetFileName).OrderBy(name => name).ToList();
            Assert.Equal(new[] { MonthFile(oldest), MonthFile(DateTime.Now) }.OrderBy(name => name), left);
            var oldMonth = new List<GraphXMLStructure>();
            XMLProcessHelper.LoadXMLRecord(ref oldMonth, MonthFile(oldest), "damaged.xml");
            Assert.Equal(new[] { 42.0 }, oldMonth.Select(point => point.NowTime.Cpus[0].Temperature));
        }

        [Fact]
        public void TheMinuteListHoldsOneSnapshotAMinuteWithEmptyOnesInTheGaps()
        {
            // newest is at 00:01:30.
            DateTime newest = new DateTime(2024, 3, 1, 0, 1, 30);
            Func<string, DateTime, MyComputer> snapshot = (name, time) =>
            {
                MyComputer data = EmptyData.BuildEmptyData();
                data.CPUs[0].Name = name;
                data.LastUpdateTime = time;
                return data;
            };
            var list = new List<MyComputer>
            {
                snapshot("newest", newest),
                snapshot("same minute", newest.AddSeconds(-25)),
                snapshot("three minutes", newest.AddSeconds(-170)),
                snapshot("too old", newest.AddMinutes(-60))
            };

            // Keeps one snapshot per minute, newest first, 60 slots long. "same minute" loses to
            // newest. 170 s back is 23:58:40 of the day before, three minutes down, so index 3.
            // The snapshot 60 minutes back falls past the last slot and is dropped, and the gaps
            // get N/A snapshots.
            CheckIfDataContiuous.SetByMinute(list, 60);

            Assert.Equal(Enumerable.Range(0, 60).Select(index => MinuteOf(newest).AddMinutes(-index)), list.Select(data => MinuteOf(data.LastUpdateTime)));
            Assert.Equal(Enumerable.Range(0, 60).Select(index => index == 0 ? "newest" : index == 3 ? "three minutes" : "N/A"), list.Select(data => data.CPUs[0].Name));
        }

        [Fact]
        public void PointsStoredFromAnotherCurrentFolderAreKept()
        {
            // The current folder moves away from the base path, yet the two points saved through
            // the provider still feed the hour list, averaging 40 and 50 to 45.
            Environment.CurrentDirectory = _folder;
            DateTime now = DateTime.Now;
            var provider = new XmlGraphStructureStorageProvider();
            provider.Save(Point(now, 40));
            provider.Save(Point(now, 50));
            var list = new List<GraphXMLStructure>();

            new GraphXMLRecord().GetPeriodPoints("Hour", 24, list, null);

            Assert.Equal(45, list[0].NowTime.Cpus[0].Temperature);
        }

        [Fact]
        public void EachGpuKeepsItsOwnFansInTheHourList()
        {
            MyComputer data = EmptyData.BuildEmptyData();
            // The clone is made before the first GPU's fans are replaced, so the second GPU keeps
            // one fan, set to 900, while the first has two.
            GPU second = data.GPUs[0].DeepClone();
            second.Name = "Second GPU";
            second.GpuFan[0].Speed = 900;
            data.GPUs[0].GpuFan = new[] { new Fan { Speed = 1000 }, new Fan { Speed = 1100 } };
            data.GPUs = new[] { data.GPUs[0], second };
            GraphXMLStructure point = new GraphXMLStructure();
            TransferRecordAndData.TransferDataToGraphRecord(ref point, data);
            Store(GlobalSettings.BasePath, new[] { point });
            var list = new List<GraphXMLStructure>();

            new GraphXMLRecord().GetPeriodPoints("Hour", 24, list, null);

            Assert.Equal("Second GPU", list[0].NowTime.Gpus[1].Name);
            // GPU 1's fans hold only its own 900, not the first GPU's 1000 and 1100.
            Assert.Equal(new[] { 900.0 }, list[0].NowTime.Gpus[1].Fans);
        }

        /// <summary>
        /// Reading holds the property and FanReading adds nothing, so cloning a FanReading has to
        /// carry over the base class's Value.
        /// </summary>
        private class Reading { public double Value { get; set; } }

        private class FanReading : Reading { }

        [Fact]
        public void ACloneKeepsTheFieldsOfItsBaseClass()
        {
            Assert.Equal(900, new FanReading { Value = 900 }.DeepClone().Value);
        }
    }
}
