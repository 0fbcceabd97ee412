using System;
using System.Collections.Generic;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Core.XMLRecord
{
    public static class CheckIfDataContiuous
    {
        /// <summary>
        /// Makes the list one snapshot a minute, newest first, for the <paramref name="counts"/>
        /// minutes that end at the newest snapshot's minute: the list's own snapshot of a minute
        /// (the newest one if it holds several), else an empty snapshot timed in that minute.
        /// Snapshots older than those minutes are dropped.
        /// </summary>
        public static void SetByMinute(List<MyComputer> dataList, int counts)
        {
            DateTime newest = dataList.Count > 0 ? dataList[0].LastUpdateTime : DateTime.Now;
            DateTime newestMinute = new DateTime(newest.Year, newest.Month, newest.Day, newest.Hour, newest.Minute, 0);
            MyComputer[] minutes = new MyComputer[counts];
            foreach (MyComputer data in dataList)
            {
                DateTime time = data.LastUpdateTime;
                double index = (newestMinute - new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0)).TotalMinutes;
                if (index >= 0 && index < counts && minutes[(int)index] == null)
                    minutes[(int)index] = data;
            }
            for (int index = 0; index < counts; index++)
            {
                if (minutes[index] == null)
                {
                    minutes[index] = EmptyData.BuildEmptyData();
                    minutes[index].LastUpdateTime = newest.AddMinutes(-index);
                }
            }
            dataList.Clear();
            dataList.AddRange(minutes);
        }
    }
}
