using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// The stored graph points: one point a minute in a file per month (GraphXMLfile{Y}y{M}m.xml,
    /// newest first), and the hour and day lists built from them.
    /// </summary>
    public class GraphXMLRecord : IXMLprocess
    {
        /// <summary>
        /// The year list, the longest one, covers 365 days; older stored points are not needed.
        /// </summary>
        const int KeptDays = 365;

        /// <summary>
        /// Fills the node with the computer's current readings, stamped with the current time, and
        /// stores it.
        /// </summary>
        public void SaveXML(GraphXMLStructure _aNode, HardwareDetector.Computer _detectComputer)
        {
            TransferRecordAndData.TransferDataToGraphRecord(ref _aNode, _detectComputer._aComputer.DeepClone());
            StorageProviderContext._graphStructureStorageProvider.Save(_aNode);
        }

        /// <summary>
        /// Adds to the list, newest first, one point for each of the last <paramref name="period"/>
        /// hours or days (the current one included) that has stored points; its readings are the
        /// averages of those points and its time is the start of the hour or day.
        /// </summary>
        public void GetPeriodPoints(string selection, int period, List<GraphXMLStructure> _periodList, HardwareDetector.Computer _detectComputer)
        {
            DateTime newest = PeriodStart(selection, DateTime.Now);
            DateTime oldest = Step(selection, newest, 1 - period);
            Dictionary<DateTime, List<MyComputer>> periodData = new Dictionary<DateTime, List<MyComputer>>();

            // Month files from the newest back, each newest first, so every period's data is too.
            for (DateTime month = new DateTime(newest.Year, newest.Month, 1); month >= new DateTime(oldest.Year, oldest.Month, 1); month = month.AddMonths(-1))
            {
                foreach (GraphXMLStructure point in LoadMonth(month))
                {
                    DateTime start = PeriodStart(selection, PointTime(point));
                    if (start < oldest || start > newest)
                        continue;
                    MyComputer data = null;
                    TransferRecordAndData.TransferGraphRecordToData(point, ref data);
                    if (!periodData.ContainsKey(start))
                        periodData[start] = new List<MyComputer>();
                    periodData[start].Add(data);
                }
            }

            for (DateTime start = newest; start >= oldest; start = Step(selection, start, -1))
            {
                if (periodData.ContainsKey(start))
                    _periodList.Add(BuildPoint(AverageData(periodData[start]), start));
            }
        }

        /// <summary>
        /// Makes the list exactly <paramref name="period"/> consecutive hours or days, newest (the
        /// current one) first: the list's own point where it has one, else a no-data point.
        /// </summary>
        public void InsertNoDataPoint(List<GraphXMLStructure> _periodList, string selection, int period, HardwareDetector.Computer _detectComputer)
        {
            DateTime newest = PeriodStart(selection, DateTime.Now);
            List<GraphXMLStructure> completeList = new List<GraphXMLStructure>();
            for (int index = 0; index < period; index++)
            {
                DateTime start = Step(selection, newest, -index);
                GraphXMLStructure point = _periodList.Find(item => PeriodStart(selection, PointTime(item)) == start);
                completeList.Add(point ?? BuildPoint(EmptyData.BuildEmptyData(), start));
            }
            _periodList.Clear();
            _periodList.AddRange(completeList);
        }

        /// <summary>
        /// Removes the stored points older than the year list needs: whole month files, and the
        /// older points of the month the year list starts in.
        /// </summary>
        public void ClearOldRawData()
        {
            DateTime oldest = DateTime.Now.Date.AddDays(1 - KeptDays);
            foreach (string path in Directory.GetFiles(GlobalSettings.BasePath, "GraphXMLfile*m.xml"))
            {
                Match name = Regex.Match(Path.GetFileName(path), @"^GraphXMLfile(\d+)y(\d+)m\.xml$");
                if (!name.Success)
                    continue;
                DateTime month = new DateTime(int.Parse(name.Groups[1].Value), int.Parse(name.Groups[2].Value), 1);
                if (month.AddMonths(1) <= oldest)
                {
                    File.Delete(path);
                }
                else if (month < oldest)
                {
                    List<GraphXMLStructure> points = LoadMonth(month);
                    points.RemoveAll(point => PointTime(point) < oldest);
                    XMLProcessHelper.SaveXMLRecord(points, MonthFile(month));
                }
            }
        }

        static string MonthFile(DateTime month)
        {
            return "GraphXMLfile" + month.Year + "y" + month.Month + "m.xml";
        }

        static List<GraphXMLStructure> LoadMonth(DateTime month)
        {
            List<GraphXMLStructure> points = new List<GraphXMLStructure>();
            XMLProcessHelper.LoadXMLRecord(ref points, MonthFile(month), MonthFile(month).Replace(".xml", "_damaged.xml"));
            return points;
        }

        static DateTime PointTime(GraphXMLStructure point)
        {
            return new DateTime(point.NowTime.Year, point.NowTime.Month, point.NowTime.Day, point.NowTime.Hour, point.NowTime.Minute, point.NowTime.Second);
        }

        static DateTime PeriodStart(string selection, DateTime time)
        {
            return selection == ConstStrings.Hour ? new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0) : time.Date;
        }

        static DateTime Step(string selection, DateTime start, int count)
        {
            return selection == ConstStrings.Hour ? start.AddHours(count) : start.AddDays(count);
        }

        /// <summary>
        /// The graph point of the data, timed at the start of its hour or day.
        /// </summary>
        static GraphXMLStructure BuildPoint(MyComputer data, DateTime start)
        {
            GraphXMLStructure point = new GraphXMLStructure();
            TransferRecordAndData.TransferDataToGraphRecord(ref point, data);
            point.NowTime.Year = start.Year;
            point.NowTime.Month = start.Month;
            point.NowTime.Day = start.Day;
            point.NowTime.Hour = start.Hour;
            point.NowTime.Minute = 0;
            point.NowTime.Second = 0;
            return point;
        }

        /// <summary>
        /// The newest data of a period with each changing reading replaced by its average over the
        /// period; names and fixed details stay those of the newest data.
        /// </summary>
        static MyComputer AverageData(List<MyComputer> dataList)
        {
            MyComputer average = dataList[0];
            if (average.CPUs != null)
            {
                for (int i = 0; i < average.CPUs.Length; i++)
                {
                    average.CPUs[i].Temperature = Average(dataList, data => data.CPUs[i].Temperature);
                    average.CPUs[i].Load = Average(dataList, data => data.CPUs[i].Load);
                    for (int j = 0; j < average.CPUs[i].Fans.Length; j++)
                        average.CPUs[i].Fans[j].Speed = Average(dataList, data => data.CPUs[i].Fans[j].Speed);
                }
            }
            if (average.GPUs != null)
            {
                for (int i = 0; i < average.GPUs.Length; i++)
                {
                    average.GPUs[i].Temperature = Average(dataList, data => data.GPUs[i].Temperature);
                    average.GPUs[i].CoreLoad = Average(dataList, data => data.GPUs[i].CoreLoad);
                    average.GPUs[i].CoreClock = Average(dataList, data => data.GPUs[i].CoreClock);
                    average.GPUs[i].MemoryClock = Average(dataList, data => data.GPUs[i].MemoryClock);
                    average.GPUs[i].ShaderClock = Average(dataList, data => data.GPUs[i].ShaderClock);
                    average.GPUs[i].MemoryLoad = Average(dataList, data => data.GPUs[i].MemoryLoad);
                    average.GPUs[i].MemoryControlLoad = Average(dataList, data => data.GPUs[i].MemoryControlLoad);
                    average.GPUs[i].VideoEngineLoad = Average(dataList, data => data.GPUs[i].VideoEngineLoad);
                    for (int j = 0; j < average.GPUs[i].GpuFan.Length; j++)
                        average.GPUs[i].GpuFan[j].Speed = Average(dataList, data => data.GPUs[i].GpuFan[j].Speed);
                }
            }
            if (average.MainBoard != null)
            {
                for (int i = 0; i < average.MainBoard.Temperature.Length; i++)
                    average.MainBoard.Temperature[i] = Average(dataList, data => data.MainBoard.Temperature[i]);
                for (int i = 0; i < average.MainBoard.Fans.Length; i++)
                    average.MainBoard.Fans[i].Speed = Average(dataList, data => data.MainBoard.Fans[i].Speed);
            }
            if (average.RAM != null)
            {
                average.RAM.Load = Average(dataList, data => data.RAM.Load);
                average.RAM.UsedMemory = Average(dataList, data => data.RAM.UsedMemory);
                average.RAM.AvailableMemory = Average(dataList, data => data.RAM.AvailableMemory);
            }
            if (average.HDDs != null)
            {
                for (int i = 0; i < average.HDDs.Length; i++)
                    average.HDDs[i].Temperature = Average(dataList, data => data.HDDs[i].Temperature);
            }
            if (average.Disks != null)
            {
                for (int i = 0; i < average.Disks.Length; i++)
                    average.Disks[i].UsedSpace = Average(dataList, data => data.Disks[i].UsedSpace);
            }
            if (average.NetStatus != null)
            {
                average.NetStatus.Upload = (int)Math.Round(Average(dataList, data => data.NetStatus.Upload));
                average.NetStatus.Download = (int)Math.Round(Average(dataList, data => data.NetStatus.Download));
            }
            return average;
        }

        /// <summary>
        /// The average of one reading; data that lacks it (other hardware at that time) is left out.
        /// The first data always has it, as the readings averaged are those of the first data.
        /// </summary>
        static double Average(List<MyComputer> dataList, Func<MyComputer, double> reading)
        {
            double sum = 0;
            int count = 0;
            foreach (MyComputer data in dataList)
            {
                try
                {
                    sum += reading(data);
                    count++;
                }
                catch (Exception)
                {
                }
            }
            return sum / count;
        }
    }
}
