/*
 * Appends exception reports to one of two capped XML logs, a main log and a client-side log, each
 * with its own name for damaged files. Both entry points load the existing list through
 * XMLProcessHelper when the file exists under GlobalSettings.BasePath. A report is skipped if the
 * same exception type from the same method was already logged in the current hour of the current
 * day. Otherwise SetErrorNode fills a new entry, which goes to the front of the list before the
 * list is saved. Entries are therefore kept newest first, and the list is cut from the end down to
 * GlobalSettings.MaxLogRecordSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using static CAMV2.Data.HardwareStructure;
using CAMV2.Data;
using CAMV2.Hardware;

namespace CAMV2.Core.XMLRecord
{
    public class ErrorXMLProcess
    {
        /// <summary>
        /// These names are joined to GlobalSettings.BasePath only for the existence checks below;
        /// the helper calls receive them as given.
        /// </summary>
        public const string Path = "ErrorLog.xml";
        public const string DamagedFilePath = "ErrorLog_damaged.xml"; //當XML檔案有問題產生時使用的檔名
        public const string ClientPath = "ErrorLog-ClientSide.xml";
        public const string DamagedClientPath = "ErrorLog-ClientSide_damaged.xml";
        /// <summary>
        /// 依照例外資訊，以及其他細項資料，自動設定錯誤節點結構的所有資料。
        /// </summary>
        /// <param name="errorLog">錯誤節點結構</param>
        /// <param name="e">例外</param>
        public static void SetErrorNode(ref ErrorXMLstructure errorLog, Exception e)
        {
            // The clock is read once, so every field comes from the same moment.
            DateTime now = DateTime.Now;
            errorLog.Year = now.Year;
            errorLog.Month = now.Month;
            errorLog.Day = now.Day;
            errorLog.Hour = now.Hour;
            errorLog.Minute = now.Minute;
            // Stores the full type name, such as System.NullReferenceException. Later reports
            // compare against it to suppress repeats.
            errorLog.ErrorType = e.GetType().ToString();
            errorLog.ErrorMessage = e.Message;
            // TargetSite is null when the exception was never thrown (and under Mono for some the
            // runtime raises); the throwing method is then left empty.
            errorLog.OccurAt = e.TargetSite?.Name;
            errorLog.CallBy = e.StackTrace;
        }

        /// <summary>
        /// 將錯誤訊息記到XML檔案去
        /// </summary>
        /// <param name="e">例外資訊</param>
        public static void ExceptionProcess(Exception e)
        {

            List<ErrorXMLstructure> ErrorLog = new List<ErrorXMLstructure>(); //存放所有錯誤記錄紀錄
            ErrorXMLstructure ErrorNode = new ErrorXMLstructure(); //存放例外資訊的容器
            // Stays true unless the scan below finds a matching entry for the current hour.
            bool IFrecord = true; //檢查同樣的錯誤有沒有重覆紀錄
            //===============================================================================
            //如果有已經存在的檔案則載入
            if (System.IO.File.Exists(GlobalSettings.BasePath + "\\" + Path)) //檢查程式目錄下的檔案是否存在
                XMLProcessHelper.LoadXMLRecord(ref ErrorLog, Path, DamagedFilePath);
            //===============================================================================
            //若存在資料則進行比較
            if (ErrorLog.Count > 0)
            {
                // The scan relies on newest-first order: it walks from the front and stops at the
                // first entry whose hour differs from now. Example: at 14:20, with entries [14:05
                // today, NullReferenceException in Foo; 13:50 today, ...], a
                // NullReferenceException thrown in Foo matches the first entry and is not logged.
                // An exception of another type moves on to the 13:50 entry, stops there, and is
                // logged. Minutes are not compared, so repeats within one hour collapse into one
                // entry.
                for (int i = 0; (i < ErrorLog.Count); i++)
                {
                    if (ErrorLog[i].Hour == DateTime.Now.Hour)
                    {
                        if ((ErrorLog[i].Year == DateTime.Now.Year) &&
                            (ErrorLog[i].Month == DateTime.Now.Month) &&
                            (ErrorLog[i].Day == DateTime.Now.Day) &&
                            (ErrorLog[i].ErrorType == e.GetType().ToString()) &&
                            (ErrorLog[i].OccurAt == e.TargetSite?.Name))
                        {
                                IFrecord = false; //如果上述欄位都符合指定項目，則不進行紀錄工作
                                break; //離開迴圈
                        }
                        else if ((ErrorLog[i].Year < DateTime.Now.Year) ||
                            (ErrorLog[i].Month < DateTime.Now.Month) ||
                            (ErrorLog[i].Day < DateTime.Now.Day))
                        {
                            //當來到此區塊時表示後面都不會有相同於目前日期的記錄了，所以就中斷迴圈
                            break; //離開迴圈
                        }
                    }
                    else
                    {
                        break; //表示已經不再同一個時間了，可以離開迴圈
                    }
                }
            }
            //===============================================================================
            //開始寫XML檔
            if (IFrecord)
            {
                SetErrorNode(ref ErrorNode, e);
                // Inserting at the front keeps the newest-first order that the scan above depends
                // on. The trim below then removes from the end, so the oldest entries go first.
                ErrorLog.Insert(0, ErrorNode);
                //維持記錄筆數的上限
                while (ErrorLog.Count > GlobalSettings.MaxLogRecordSize)
                    ErrorLog.RemoveAt(ErrorLog.Count - 1);
                //寫入更新資訊
                XMLProcessHelper.SaveXMLRecord<ErrorXMLstructure>(ErrorLog, Path);
            }
        }

        /// <summary>
        /// Uses the same duplicate check, ordering and trimming as ExceptionProcess, but reads and
        /// writes the client-side file and its damaged-file name.
        /// </summary>
        public static void ExceptionForClient(Exception e)
        {

            List<ErrorXMLstructure> ErrorLog = new List<ErrorXMLstructure>(); //存放所有錯誤記錄紀錄
            ErrorXMLstructure ErrorNode = new ErrorXMLstructure(); //存放例外資訊的容器
            bool IFrecord = true; //檢查同樣的錯誤有沒有重覆紀錄
            //===============================================================================
            //如果有已經存在的檔案則載入
            if (System.IO.File.Exists(GlobalSettings.BasePath + "\\" + ClientPath)) //檢查程式目錄下的檔案是否存在
                XMLProcessHelper.LoadXMLRecord(ref ErrorLog, ClientPath, DamagedClientPath);
            //===============================================================================
            //若存在資料則進行比較
            if (ErrorLog.Count > 0)
            {
                for (int i = 0; (i < ErrorLog.Count); i++)
                {
                    if (ErrorLog[i].Hour == DateTime.Now.Hour)
                    {
                        if ((ErrorLog[i].Year == DateTime.Now.Year) &&
                            (ErrorLog[i].Month == DateTime.Now.Month) &&
                            (ErrorLog[i].Day == DateTime.Now.Day) &&
                            (ErrorLog[i].ErrorType == e.GetType().ToString()) &&
                            (ErrorLog[i].OccurAt == e.TargetSite?.Name))
                        {
                            IFrecord = false; //如果上述欄位都符合指定項目，則不進行紀錄工作
                            break; //離開迴圈
                        }
                        else if ((ErrorLog[i].Year < DateTime.Now.Year) ||
                            (ErrorLog[i].Month < DateTime.Now.Month) ||
                            (ErrorLog[i].Day < DateTime.Now.Day))
                        {
                            //當來到此區塊時表示後面都不會有相同於目前日期的記錄了，所以就中斷迴圈
                            break; //離開迴圈
                        }
                    }
                    else
                    {
                        break; //表示已經不再同一個時間了，可以離開迴圈
                    }
                }
            }
            //===============================================================================
            //開始寫XML檔
            if (IFrecord)
            {
                SetErrorNode(ref ErrorNode, e);
                ErrorLog.Insert(0, ErrorNode);
                //維持記錄筆數的上限
                while (ErrorLog.Count > GlobalSettings.MaxLogRecordSize)
                    ErrorLog.RemoveAt(ErrorLog.Count - 1);
                //寫入更新資訊
                XMLProcessHelper.SaveXMLRecord<ErrorXMLstructure>(ErrorLog, ClientPath);
            }
        }
    }
}
