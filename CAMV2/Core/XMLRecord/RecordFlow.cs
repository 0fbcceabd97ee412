/*
 * Keeps several independent in-memory flow logs, one per activity: the general run, port
 * detection, grid and Kraken detection, LED settings, server linking and start reporting. Each log
 * is mirrored to its own XML file. Every Save method adds a timestamped FlowRecord to its static
 * list and passes the whole list to XMLProcessHelper.SaveXMLRecord, so each save carries every
 * entry recorded in this run. Each list has a fixed cap, after which calls do nothing. Every log
 * except the second general log also has an enable flag, cleared by a Stop method where one
 * exists. Failures go to ErrorXMLProcess.ExceptionProcess instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    public class RecordFlow
    {
        #region 記錄XML檔案路徑
        /// <summary>
        /// Each path pairs with one list below. LinkingInternetServerRecordPath goes with
        /// DetectChangingServerFlowRecord, and RecordServerStartReport goes with
        /// DetectServerStartReportFlowRecord.
        /// </summary>
        public const string FlowRecordPath = "FlowRecord.xml";
        public const string FlowRecordPath2 = "FlowRecord2.xml";
        public const string DetectAllPortsFlowRecordPath = "FlowRecord-DetectAllPorts.xml";
        public const string DetectGridFlowRecordPath = "FlowRecord-DetectGrid.xml";
        public const string DetectKrakenFlowRecordPath = "FlowRecord-DetectKraken.xml";
        public const string DetectKrakenLedSettingPath = "FlowRecord-KrakenLEDSettings.xml";
        public const string LinkingInternetServerRecordPath = "FlowRecord-LinkingInternetServer.xml";
        public const string RecordServerStartReport = "StartReportRecord.xml";
        #endregion

        #region 執行時的紀錄檔屬性
        /// <summary>
        /// The lists live for the whole process and are never cleared, so a list that reaches its
        /// cap stays full until the program restarts.
        /// </summary>
        static System.Collections.Generic.List<FlowRecord> RunningFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //當次程式執行時的流程記錄
        static System.Collections.Generic.List<FlowRecord> RunningFlowRecord2 = new System.Collections.Generic.List<FlowRecord>(); //當次程式執行時的流程記錄2
        static System.Collections.Generic.List<FlowRecord> DetectAllPortsFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //偵測硬體設備輸出入埠時的流程記錄
        static System.Collections.Generic.List<FlowRecord> DetectGridFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //偵測Grid時的流程記錄
        static System.Collections.Generic.List<FlowRecord> DetectKrakenFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //偵測NZXT Kraken時的流程記錄
        static System.Collections.Generic.List<FlowRecord> DetectKrakenLedSettingRecord = new System.Collections.Generic.List<FlowRecord>(); //偵測NZXT Kraken時的流程記錄
        static System.Collections.Generic.List<FlowRecord> DetectChangingServerFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //偵測CAM官網時的流程紀錄
        static System.Collections.Generic.List<FlowRecord> DetectServerStartReportFlowRecord = new System.Collections.Generic.List<FlowRecord>(); //啟動回報時的流程記錄

        /// <summary>
        /// All flags start true except IfRecordLinkingInternetServer. Once a flag is cleared, the
        /// matching Save method ignores further calls, and only the server-linking flag can be
        /// turned back on.
        /// </summary>
        static bool IfRecordFlowLog = true; //是否紀錄流程
        static bool IfRecordAllPortsLog = true; //是否紀錄偵測連接埠時的流程
        static bool IfRecordDetectGridLog = true; //是否紀錄偵測GRID時的紀錄
        static bool IfRecordDetectKrakenLog = true; //是否紀錄偵測Kraken時的紀錄
        static bool IfRecordDetectKrakenLedSettingLog = true; //是否記錄硬體顏色的流程紀錄

        static bool IfRecordLinkingInternetServer = false; //是否紀錄連線到CAM官網伺服器時的流程

        static bool IfRecordServerStartReport = true; //是否記錄是否上傳伺服器啟始檔案時的紀錄
        #endregion

        /// <summary>
        /// Has no enable flag and the largest cap, 300 entries.
        /// </summary>
        public static void SaveFlowLog2(string process)
        {
            try
            {
                // Example: with 299 entries the check passes, the list grows to 300 and is saved.
                // Every later call fails the check and writes nothing.
                if (RunningFlowRecord2.Count < 300)
                {
                    // Timestamps are stored as strings precise to the second, so entries made
                    // within the same second share a time.
                    RunningFlowRecord2.Add(new FlowRecord()
                    {
                        Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                        Process = process
                    });
                    XMLProcessHelper.SaveXMLRecord<FlowRecord>(RunningFlowRecord2, FlowRecordPath2);
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        /// <summary>
        /// 儲存程式執行時的流程記錄
        /// </summary>
        /// <param name="process">流程說明</param>
        public static void SaveFlowLog(string process)
        {
            try
            {
                // Both the flag and the 200-entry cap must allow the entry. After
                // StopSavingFlowLog, calls are dropped even while below the cap.
                if (IfRecordFlowLog && RunningFlowRecord.Count<200)
                {
                    RunningFlowRecord.Add(new FlowRecord()
                    {
                        Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                        Process = process
                    });
                    // The whole list is passed on every call, so the data written per call grows
                    // with the number of entries.
                    XMLProcessHelper.SaveXMLRecord<FlowRecord>(RunningFlowRecord, FlowRecordPath);
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        public static void StopSavingFlowLog()
        {
            // Only future SaveFlowLog calls are affected; entries already saved are not removed.
            IfRecordFlowLog = false;
        }

        /// <summary>
        /// 記錄程式在偵測輸出出埠時的流程紀錄
        /// </summary>
        /// <param name="process"></param>
        public static void SaveDetectingPortsLog(string process)
        {
            try
            {
                if (IfRecordAllPortsLog)
                {
                    // The port-detection log is capped at 50 entries.
                    if (DetectAllPortsFlowRecord.Count < 50)
                    {
                        DetectAllPortsFlowRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectAllPortsFlowRecord, DetectAllPortsFlowRecordPath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        public static void StopSavingDetectingPortsLog()
        {
            IfRecordAllPortsLog = false;
        }

        public static void SaveDetectingGridLog(string process)
        {
            try
            {
                if (IfRecordDetectGridLog)
                {
                    // Grid detection keeps up to 100 entries.
                    if (DetectGridFlowRecord.Count < 100)
                    {
                        DetectGridFlowRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectGridFlowRecord, DetectGridFlowRecordPath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        public static void StopSavingDetectingGridLog()
        {
            IfRecordDetectGridLog = false;
        }

        public static void SaveDetectingKrakenLog(string process)
        {
            try
            {
                if (IfRecordDetectKrakenLog)
                {
                    // Kraken detection also keeps up to 100 entries; StopSavingDetectingKrakenLog
                    // turns it off.
                    if (DetectKrakenFlowRecord.Count < 100)
                    {
                        DetectKrakenFlowRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectKrakenFlowRecord, DetectKrakenFlowRecordPath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        public static void SaveDetectingKrakenLedSetting(string process)
        {
            try
            {
                if (IfRecordDetectKrakenLedSettingLog)
                {
                    // LED settings keep up to 200 entries.
                    if (DetectKrakenLedSettingRecord.Count < 200)
                    {
                        DetectKrakenLedSettingRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectKrakenLedSettingRecord, DetectKrakenLedSettingPath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        public static void StopSavingDetectingKrakenLedSetting()
        {
            IfRecordDetectKrakenLedSettingLog = false;
        }

        /// <summary>
        /// 停止儲存Kraken推送錯誤的流程紀錄
        /// </summary>
        public static void StopSavingDetectingKrakenLog()
        {
            IfRecordDetectKrakenLog = false;
        }

        public static void SaveLinkingInternetServerLog(string process)
        {
            try
            {
                // This flag starts false, so nothing is recorded until
                // BeginSavingChangingServerLog is called. Stopping and beginning again resumes
                // appending to the same list.
                if (IfRecordLinkingInternetServer)
                {
                    if (DetectChangingServerFlowRecord.Count < 200)
                    {
                        DetectChangingServerFlowRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectChangingServerFlowRecord, LinkingInternetServerRecordPath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }

        /// <summary>
        /// 停止儲存上傳伺服器時的流程紀錄
        /// </summary>
        public static void StopSavingChangingServerLog()
        {
            IfRecordLinkingInternetServer = false;
        }

        /// <summary>
        /// 開始儲存上傳伺服器時的流程紀錄
        /// </summary>
        public static void BeginSavingChangingServerLog()
        {
            // Re-enabling does not clear the list, so the 200-entry cap counts entries from every
            // enabled period.
            IfRecordLinkingInternetServer = true;
        }

        public static void SaveServerStartReport(string process)
        {
            try
            {
                // No method in this class clears this flag, so start-report logging stays on and
                // is limited only by its 50-entry cap.
                if (IfRecordServerStartReport)
                {
                    if (DetectServerStartReportFlowRecord.Count < 50)
                    {
                        DetectServerStartReportFlowRecord.Add(new FlowRecord()
                        {
                            Time = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                            Process = process
                        });
                        XMLProcessHelper.SaveXMLRecord<FlowRecord>(DetectServerStartReportFlowRecord, RecordServerStartReport);
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors here go to the main error log, which drops repeats of the same type and
                // method within the hour.
                ErrorXMLProcess.ExceptionProcess(ex); //將錯誤訊息寫入記錄檔
            }
        }
    }
}
