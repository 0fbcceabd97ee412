/*
 * Keeps FPS samples as a list of lists, each inner list stored as one JSON file under FPSRecord in
 * the application folder, and derives the current game's figures from them. LoadAllFPSRecord reads
 * the files in descending name order, and CheckContinuity fills time gaps with placeholder nodes
 * and shapes the data into 180 lists of up to 20 nodes, each list treated as descending in time.
 * The average, max/min and per-list averages are then computed from that shaped data into public
 * static fields shared by every caller. CreatMinListDone holds AddMinRecordToMinList back until
 * CalculateFPSMinList has built the per-list averages. The public methods catch exceptions and
 * pass them to ErrorXMLProcess.ExceptionProcess instead of throwing.
 */
namespace CAMV2.Core.XMLRecord
{
    using Data.Remoting;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Json;

    public class FPSRecordProcessor
    {
        /// <summary>
        /// 当前游戏Max Min几个值计算的最近时间
        /// </summary>
        public static DateTime CurrentGameMaxMinLatestTime;

        /// <summary>
        /// 当前游戏名
        /// </summary>
        public static string CurrentGame = "";

        /// <summary>
        /// 当前游戏，当前游戏最大FPS -1表示没有数据
        /// </summary>
        public static double CurrentGameMaxFps = -1;

        /// <summary>
        /// 当前游戏，当前游戏最小FPS -1表示没有数据
        /// </summary>
        public static double CurrentGameMinFps = -1;

        /// <summary>
        /// 当前游戏，当前游戏平均FPS -1表示没有数据
        /// </summary>
        public static double CurrentGameAverageFps = -1;

        /// <summary>
        /// 当前游戏，当前游戏实时FPS -1表示没有数据
        /// </summary>
        public static double CurrentGameFps = -1;

        /// <summary>
        /// 每分钟游戏Record记录列表
        /// </summary>
        public static List<FPSDataEntity> FPSRecordListsPerMin;

        /// <summary>
        /// 当前每分钟游戏记录点已生成
        /// </summary>
        public static bool CreatMinListDone = false;

        /// <summary>
        /// 保存FPSRecord数组，FPS实时记录的最长时间为30*60
        /// </summary>
        /// <param name="recordList"></param>
        public static void SaveFPSRecord(List<FPSDataEntity> recordList, string timeStamp)
        {
            try
            {
                // The folder sits under the application domain's base directory and is created on
                // first use, so the write below has somewhere to go.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord"))
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord");

                // Every '.', '-' and ':' is stripped from the stamp, so a stamp such as 1.2-3:4
                // names the file FPSList-1234; FileMode.Create overwrites a file with the same
                // stamp.
                using (FileStream fileStream = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord\\FPSList-" + timeStamp.Replace(".", "").Replace("-", "").Replace(":", ""), FileMode.Create, FileAccess.ReadWrite))
                {
                    // The whole list is written as one JSON array, the form LoadAllFPSRecord reads
                    // back with the same serializer type.
                    var ser = new DataContractJsonSerializer(typeof(List<FPSDataEntity>));
                    ser.WriteObject(fileStream, recordList);
                }

                #region 游戏记录30分钟，180个文件 核对和删除
                // Each pass rereads the folder and deletes at most one file, so the loop ends once
                // 182 or fewer files remain (3*30*2+2) or the folder is empty.
                while (true)
                {
                    var fileNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord");
                    if (fileNames != null && fileNames.Length > 0)
                    {
                        // Sorting then reversing puts names in descending order, so the last
                        // entry, the one deleted, is the name that sorts lowest.
                        Array.Sort(fileNames);
                        Array.Reverse(fileNames);
                        if (fileNames.Length > 3 * 30 * 2 + 2)
                            File.Delete(fileNames[fileNames.Length - 1]);
                    }
                    if (fileNames != null && fileNames.Length > 3 * 30 * 2 + 2)
                    { }
                    else
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// 加载FPSRecord数组，FPS实时记录的最长时间为30*60
        /// </summary>
        /// <param name="recordLists"></param>
        public static void LoadAllFPSRecord(ref List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord"))
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord");

                // The caller's list is replaced, not appended to; if reading fails midway, the
                // lists read so far stay in it.
                recordLists = new List<List<FPSDataEntity>>();

                var fileNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "FPSRecord");
                if (fileNames != null && fileNames.Length > 0)
                {
                    // Descending name order makes recordLists[0] the file whose name sorts
                    // highest, which the other methods treat as the newest.
                    Array.Sort(fileNames);
                    Array.Reverse(fileNames);
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        // Files without FPSList in the name are skipped and never parsed.
                        if (File.Exists(fileNames[i]) && fileNames[i].Contains("FPSList"))
                        {
                            using (FileStream fileStream = new FileStream(@fileNames[i], FileMode.Open, FileAccess.Read))
                            {
                                var ser = new DataContractJsonSerializer(typeof(List<FPSDataEntity>));
                                recordLists.Add((List<FPSDataEntity>)ser.ReadObject(fileStream));
                            }
                        }
                    }
                    CurrentGameFps = recordLists[0][0].RawFPS;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        public static void CheckContinuity(ref List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                // An empty outer list gets a new first list, and an empty first list gets a
                // placeholder stamped with the current time, so the walk below has a node to start
                // from.
                if (recordLists == null || recordLists.Count < 1)
                    recordLists.Insert(0, new List<FPSDataEntity>());
                if (recordLists[0].Count < 1)
                    recordLists[0].Insert(0, new FPSDataEntity() { GameName = "N/A", AverageFPS = -1, MaxFPS = -1, MinFPS = -1, RawFPS = -1, Resolution = "N/A", RecordTime = DateTime.Now });

                // Walks 180 lists (30*3*2) with up to 20 slots each (10*2), bridging time gaps
                // with placeholders from CreateEmptyNode, each 3 s older than the node before it.
                for (int i = 0; i < 30 * 3 * 2; i++)
                {
                    for (int j = 0; j < 10 * 2; j++)
                    {
                        {
                            // Inside a list, neighbours more than 10 s apart get a placeholder
                            // between them, and the next pass compares that placeholder with the
                            // same older node; a 16 s gap gets placeholders at -3 s and -6 s,
                            // after which the pair is within 10 s.
                            if (j + 1 < recordLists[i].Count && j + 1 < 20)
                            {
                                if ((recordLists[i][j].RecordTime - recordLists[i][j + 1].RecordTime).TotalSeconds <= 10)
                                { }
                                else
                                    recordLists[i].Insert(j + 1, CreateEmptyNode(recordLists[i][j]));
                            }
                            else if (j + 1 >= recordLists[i].Count && j + 1 < 20)
                            {
                                // At the end of a short list, padding stops if the next list's
                                // first node is within 10 s; otherwise, or with no next list, a
                                // placeholder is appended and the next pass continues from it,
                                // filling the list toward 20 nodes.
                                if (i + 1 < recordLists.Count && recordLists[i].Count > 0 && (recordLists[i][j].RecordTime - recordLists[i + 1][0].RecordTime).TotalSeconds <= 10)
                                    break;
                                else if (i + 1 < recordLists.Count && recordLists[i].Count > 0 && (recordLists[i][j].RecordTime - recordLists[i + 1][0].RecordTime).TotalSeconds > 10)
                                    recordLists[i].Insert(j + 1, CreateEmptyNode(recordLists[i][j]));
                                else if (i + 1 >= recordLists.Count)
                                    recordLists[i].Insert(j + 1, CreateEmptyNode(recordLists[i][j]));
                            }
                            else
                            {
                                // At the 20th slot the join to the next list is checked; within
                                // the first 180 lists a missing next list is created holding one
                                // placeholder.
                                if (i + 1 < 30 * 3 * 2)
                                {
                                    if (i + 1 < recordLists.Count)
                                    {
                                        if (recordLists[i + 1].Count > 0)
                                        {
                                            // A gap under 60 s gets one placeholder at the head of
                                            // the next list, only when it exceeds 10 s; a gap of
                                            // 60 s or more gets a new list inserted between the
                                            // two, moving the older data one index later.
                                            if ((recordLists[i][recordLists[i].Count - 1].RecordTime - recordLists[i + 1][0].RecordTime).TotalSeconds < 60)
                                            {
                                                if ((recordLists[i][recordLists[i].Count - 1].RecordTime - recordLists[i + 1][0].RecordTime).TotalSeconds <= 10)
                                                { }
                                                else
                                                    recordLists[i + 1].Insert(0, CreateEmptyNode(recordLists[i][recordLists[i].Count - 1]));
                                            }
                                            else
                                            {
                                                recordLists.Insert(i + 1, new List<FPSDataEntity>());
                                                recordLists[i + 1].Insert(0, CreateEmptyNode(recordLists[i][recordLists[i].Count - 1]));
                                            }
                                        }
                                        else
                                        {
                                            // An empty next list gets a placeholder so its head
                                            // can be compared on the following outer pass.
                                            recordLists[i + 1].Insert(0, CreateEmptyNode(recordLists[i][recordLists[i].Count - 1]));
                                        }
                                    }
                                    else
                                    {
                                        recordLists.Insert(i + 1, new List<FPSDataEntity>());
                                        recordLists[i + 1].Insert(0, CreateEmptyNode(recordLists[i][recordLists[i].Count - 1]));
                                    }
                                }
                            }
                        }
                    }
                    // Insertions can push a list past 20 nodes; the oldest extras at the tail are
                    // dropped.
                    while (recordLists[i].Count > 10 * 2)
                    {
                        recordLists[i].RemoveAt(recordLists[i].Count - 1);
                    }
                }

                // Inserted lists can push the count past 180; the oldest lists at the end are
                // dropped.
                while (recordLists.Count > 3 * 30 * 2)
                {
                    recordLists.RemoveAt(recordLists.Count - 1);
                }

                // Pads the end with placeholders until the node total reaches at least 3600 (180
                // lists of 20).
                CheckTotalNodeCounts(ref recordLists);
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Builds a placeholder sample with -1 FPS values and N/A text, stamped 3 s before the
        /// given node, so a node at t yields one at t - 3 s.
        /// </summary>
        private static FPSDataEntity CreateEmptyNode(FPSDataEntity node)
        {
            FPSDataEntity recordEntity = new FPSDataEntity() { GameName = "N/A", AverageFPS = -1, MaxFPS = -1, MinFPS = -1, RawFPS = -1, Resolution = "N/A" };
            recordEntity.RecordTime = node.RecordTime - new TimeSpan(0, 0, 3);
            return recordEntity;
        }

        /// <summary>
        /// Counts all nodes and, if there are under 3600, starts a new final list from the last
        /// node of the previous list, then appends placeholders, each 3 s older than the last,
        /// until the counter reaches 3600.
        /// </summary>
        private static void CheckTotalNodeCounts(ref List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                int iTotalNodeCounts = 0;

                for (int i = 0; i < recordLists.Count; i++)
                {
                    for (int j = 0; j < recordLists[i].Count; j++)
                    {
                        iTotalNodeCounts++;
                    }
                }

                if (iTotalNodeCounts < 3600)
                {
                    recordLists.Insert(recordLists.Count, new List<FPSDataEntity>());
                    recordLists[recordLists.Count - 1].Insert(0, CreateEmptyNode(recordLists[recordLists.Count - 2][recordLists[recordLists.Count - 2].Count - 1]));
                }
                while (iTotalNodeCounts < 3600)
                {
                    recordLists[recordLists.Count - 1].Add(CreateEmptyNode(recordLists[recordLists.Count - 1][recordLists[recordLists.Count - 1].Count - 1]));
                    iTotalNodeCounts++;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Averages the current game's RawFPS over a 10-minute window, taking the game and
        /// reference time from recordLists[0][0]; CurrentGame and CurrentGameMaxMinLatestTime are
        /// overwritten as a side effect.
        /// </summary>
        public static void CheckCurrentAverage(List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                if (recordLists != null && recordLists.Count > 0 && recordLists[0].Count > 0)
                {
                    CurrentGame = recordLists[0][0].GameName;
                    CurrentGameMaxMinLatestTime = DeepCloneHelper.DeepClone<DateTime>(recordLists[0][0].RecordTime);
                    CurrentGameAverageFps = 0;
                    // With no match the sum stays 0 and is not divided.
                    int sampleCount = 0;

                    for (int i = 0; i < recordLists.Count; i++)
                    {
                        for (int j = 0; j < recordLists[i].Count; j++)
                        {
                            // Placeholders, readings of 1 or less and other games are skipped; a
                            // node less than 10 minutes older than the reference, or newer than
                            // it, counts.
                            if (recordLists[i][j].RawFPS > 1 && CurrentGame == recordLists[i][j].GameName && (CurrentGameMaxMinLatestTime - recordLists[i][j].RecordTime).TotalMinutes < 10)
                            {
                                CurrentGameAverageFps += recordLists[i][j].RawFPS;
                                sampleCount++;
                            }
                        }
                    }

                    if (sampleCount > 0)
                        CurrentGameAverageFps /= sampleCount;
                    // Example: samples 60, 58 and 0.5 give 118 / 2 = 59.0.
                    CurrentGameAverageFps = Math.Round(CurrentGameAverageFps, 1);
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Finds the max and min RawFPS over the same window and filter as CheckCurrentAverage;
        /// both reset to -1 first, so -1 remains when no node qualifies.
        /// </summary>
        public static void CheckCurrentGameMaxMin(List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                if (recordLists != null && recordLists.Count > 0 && recordLists[0].Count > 0)
                {
                    CurrentGame = recordLists[0][0].GameName;
                    CurrentGameMaxMinLatestTime = DeepCloneHelper.DeepClone<DateTime>(recordLists[0][0].RecordTime);
                    CurrentGameMaxFps = -1;
                    CurrentGameMinFps = -1;
                    for (int i = 0; i < recordLists.Count; i++)
                    {
                        for (int j = 0; j < recordLists[i].Count; j++)
                        {
                            if (recordLists[i][j].RawFPS > 1 && CurrentGame == recordLists[i][j].GameName && (CurrentGameMaxMinLatestTime - recordLists[i][j].RecordTime).TotalMinutes < 10)
                            {
                                if (CurrentGameMaxFps < recordLists[i][j].RawFPS)
                                    CurrentGameMaxFps = Math.Round(recordLists[i][j].RawFPS, 1);
                                // The -1 test seeds the minimum from the first qualifying sample,
                                // since -1 is below every real reading.
                                if (CurrentGameMinFps > recordLists[i][j].RawFPS || CurrentGameMinFps == -1)
                                    CurrentGameMinFps = Math.Round(recordLists[i][j].RawFPS, 1);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// 用最新的FPS记录重新计算当前游戏的最大最小值
        /// </summary>
        /// <param name="record"></param>
        public static void CheckLatestCurrentGameMaxMin(FPSDataEntity record)
        {
            try
            {
                if (record != null)
                {
                    // Updates max and min from one new sample with no time window, accepting
                    // RawFPS above 0 where the full scan needs above 1, and only for the game
                    // CurrentGame already names, so a full scan must have set it first.
                    if (record.RawFPS > 0 && CurrentGame == record.GameName)
                    {
                        if (CurrentGameMaxFps < record.RawFPS)
                            CurrentGameMaxFps = Math.Round(record.RawFPS, 1);
                        if (CurrentGameMinFps > record.RawFPS || CurrentGameMinFps == -1)
                            CurrentGameMinFps = Math.Round(record.RawFPS, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// 计算FPS记录数组，将每个数组项，由每秒FPS的数组，转换为平均FPS记录。
        /// </summary>
        public static void CalculateFPSMinList(List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                // Rebuilds the per-list averages from scratch; it reads 180 lists, each with at
                // least one node, the shape CheckContinuity produces.
                FPSRecordListsPerMin = new List<FPSDataEntity>();
                int iAverageCount = 0;
                for (int i = 0; i < 30 * 3 * 2; i++)
                {
                    // The copy of the first node becomes the entry, keeping that node's game and
                    // time, and the other nodes' RawFPS are added into it.
                    FPSRecordListsPerMin.Add(DeepCloneHelper.DeepClone<FPSDataEntity>(recordLists[i][0]));
                    iAverageCount = 1;

                    for (int j = 1; j < recordLists[i].Count; j++)
                    {
                        // Only positive readings count; a placeholder head of -1 is replaced by
                        // the first positive reading without raising the count, which starts at 1.
                        // Example: -1, 60, 58 gives 118 / 2 = 59; all placeholders leave -1 / 1 =
                        // -1.
                        if (recordLists[i][j].RawFPS > 0)
                        {
                            if (FPSRecordListsPerMin[i].RawFPS > 0)
                            {
                                FPSRecordListsPerMin[i].RawFPS += recordLists[i][j].RawFPS;
                                iAverageCount += 1;
                            }
                            else
                                FPSRecordListsPerMin[i].RawFPS = recordLists[i][j].RawFPS;
                        }
                    }

                    FPSRecordListsPerMin[i].RawFPS /= iAverageCount;
                }

                CreatMinListDone = true;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// 将最新的FPS记录插入到FPS每分钟平均记录数组中去
        /// </summary>
        /// <param name="recordLists"></param>
        public static void AddMinRecordToMinList(List<List<FPSDataEntity>> recordLists)
        {
            try
            {
                // Acts only once the per-list averages exist and the newest list's head is at
                // least 60 s newer than the newest entry, so one newest list adds at most one
                // entry.
                if (CreatMinListDone
                    && (recordLists[0][0].RecordTime - FPSRecordListsPerMin[0].RecordTime).TotalSeconds >= 60)
                {
                    // A copy, so the averaging below leaves the record's own sample as it came.
                    FPSRecordListsPerMin.Insert(0, DeepCloneHelper.DeepClone<FPSDataEntity>(recordLists[0][0]));
                    // Same averaging as CalculateFPSMinList, applied to the newest list only.
                    int iAverageCount = 1;
                    for (int j = 1; j < recordLists[0].Count; j++)
                    {
                        if (recordLists[0][j].RawFPS > 0)
                        {
                            if (FPSRecordListsPerMin[0].RawFPS > 0)
                            {
                                FPSRecordListsPerMin[0].RawFPS += recordLists[0][j].RawFPS;
                                iAverageCount += 1;
                            }
                            else
                                FPSRecordListsPerMin[0].RawFPS = recordLists[0][j].RawFPS;
                        }
                    }

                    FPSRecordListsPerMin[0].RawFPS /= iAverageCount;

                    // Keeps at most 181 entries (30*3*2+1), dropping the oldest at the end.
                    while (FPSRecordListsPerMin.Count > 30 * 3 * 2 + 1)
                    {
                        FPSRecordListsPerMin.RemoveAt(FPSRecordListsPerMin.Count - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
    }
}
