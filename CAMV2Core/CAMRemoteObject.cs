/*
 * Serves remote callers the computer data, the current user and the overlay settings, and takes in
 * FPS samples. Its state is static and shared by every instance: the overlay settings, one lock
 * and the FPS record lists. GetData loads the stored records on its first call, under the lock,
 * before returning data. ReceiveFPSData hands each sample to a thread-pool task that updates the
 * same lists under that lock, so loading and updating never overlap.
 */
using CAMV2.Core.XMLRecord;
using static CAMV2.Data.HardwareStructure;
using CAMV2.Data.Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CAMV2.Core
{
    public class CAMRemoteObject : MarshalByRefObject, Data.Remoting.ICAMRemoteObject
    {
        private static OverlaySetting _overlaySettings = new OverlaySetting();
        public static OverlaySetting OverlaySettings { get => _overlaySettings; set => _overlaySettings = value; }

        private static bool _firstLoadFPS = true;

        public static object Lock = new object();

        /// <summary>
        /// Segments are kept newest first, and index 0 is the segment being filled. Within a
        /// segment, samples are also inserted at index 0, so [0][0] is the newest sample and the
        /// segment's last entry is its oldest.
        /// </summary>
        public static List<List<FPSDataEntity>> FPSRecordListsPerSec;
 
        public MyComputer GetData()
        {
            // The flag is checked again and cleared inside the lock before loading, so the records
            // are loaded once, and a load that throws is not retried.
            if(_firstLoadFPS)
            lock(Lock)
                {
                    if (_firstLoadFPS)
                    try
                    {
                        _firstLoadFPS = false;
                        FPSRecordProcessor.LoadAllFPSRecord(ref FPSRecordListsPerSec);
                        // Makes sure a current segment exists at index 0 even when no stored
                        // records were loaded.
                        if (FPSRecordListsPerSec.Count < 1)
                            FPSRecordListsPerSec.Insert(0, new List<FPSDataEntity>());
                        FPSRecordProcessor.CheckCurrentAverage(FPSRecordListsPerSec);
                        FPSRecordProcessor.CheckContinuity(ref FPSRecordListsPerSec);
                        FPSRecordProcessor.CalculateFPSMinList(FPSRecordListsPerSec);
                    }
                    catch(Exception e)
                    {
                        ErrorXMLProcess.ExceptionProcess(e);
                    }
                    
                }

            // The shared computer object is returned whether or not the load succeeded.
            return EntryPoint._computer._aComputer;
        }

        

        public string GetAccount()
        {
            return ComputerDataHub.CurrentUser;
        }

        public OverlaySetting GetOverlaySetting()
        {
            return OverlaySettings;
        }


        /// <summary>
        /// Seconds between the incoming sample and the newest stored sample; it is static and
        /// shared, but it is written only inside the lock.
        /// </summary>
        private static double  _fpsInterval = 0;
        public void ReceiveFPSData(FPSDataEntity data)
        {
                // The call returns at once, and tasks each take the lock on their own, so samples
                // sent close together may be processed out of order.
                Task.Run(() => {
                    // While the overlay is disabled, a sample is dropped completely and
                    // CurrentGameFps is not updated.
                    if (!OverlaySettings.Enabled)
                        return;
                    bool messageUI;
                    lock(Lock)
                    {
                        try
                        {
                            messageUI = false;
                            FPSRecordProcessor.CurrentGameFps = data.RawFPS;
                            
                            if (FPSRecordListsPerSec == null)
                                FPSRecordListsPerSec = new List<List<FPSDataEntity>>();
                            
                            if (FPSRecordListsPerSec.Count == 0)
                                FPSRecordListsPerSec.Insert(0, new List<FPSDataEntity>());
                            
                            if (FPSRecordListsPerSec[0].Count > 0)
                            {
                                _fpsInterval = (data.RecordTime - FPSRecordListsPerSec[0][0].RecordTime).TotalSeconds;
                                // Thins the samples to at least 3 seconds apart: if the newest
                                // stored sample is at 10:00:00, a sample at 10:00:02 is not stored
                                // but one at 10:00:03 is.
                                if (_fpsInterval >= 3)
                                {
                                    // A gap of 10 seconds or more means the record was
                                    // interrupted, so continuity and the minimum list are
                                    // recomputed after the insert.
                                    if (_fpsInterval >= 10) messageUI = true;
                                    // Rolls over to a new segment once a sample is more than 60
                                    // seconds after the segment's oldest sample; with the oldest
                                    // at 10:00:00, a sample at 10:01:01 saves the segment and
                                    // starts a new one.
                                    if ((data.RecordTime - FPSRecordListsPerSec[0][FPSRecordListsPerSec[0].Count - 1].RecordTime).TotalSeconds > 60)
                                    {
                                        // The saved segment is named after its newest sample's
                                        // time.
                                        FPSRecordProcessor.SaveFPSRecord(FPSRecordListsPerSec[0], FPSRecordListsPerSec[0][0].RecordTime.ToString("yyyy.MM.dd-HH:mm:ss"));
                                        FPSRecordListsPerSec.Insert(0, new List<FPSDataEntity>());
                                        // At most 183 segments are kept, and the oldest are
                                        // dropped from the end.
                                        while (FPSRecordListsPerSec.Count > 183)
                                        {
                                            FPSRecordListsPerSec.RemoveAt(FPSRecordListsPerSec.Count - 1);
                                        }
                                    }
        
                                    FPSRecordListsPerSec[0].Insert(0, data);
                                    if (messageUI)
                                    {
                                        messageUI = false;
                                        FPSRecordProcessor.CheckContinuity(ref FPSRecordListsPerSec);
                                        FPSRecordProcessor.CalculateFPSMinList(FPSRecordListsPerSec);
        
        
                                    }
                                }
                            }
                            else
                            {
                                // The first sample of an empty segment is always stored, whatever
                                // its time.
                                FPSRecordListsPerSec[0].Insert(0, data);
                                FPSRecordProcessor.CheckContinuity(ref FPSRecordListsPerSec);
                                FPSRecordProcessor.CalculateFPSMinList(FPSRecordListsPerSec);
                            }
                            // These run for every sample that reaches the lock, including samples
                            // thinned out above.
                            FPSRecordProcessor.AddMinRecordToMinList(FPSRecordListsPerSec);
                            FPSRecordProcessor.CheckCurrentAverage(FPSRecordListsPerSec);
                        }
                        catch (Exception e)
                        {
                            ErrorXMLProcess.ExceptionProcess(e);
                        }
                    }
                    
                });
         }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lifetime, so it is not released
        /// while clients still hold it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
