/*
 * Drives one or more Kraken coolers through the KrakenAPI handle calls. It counts the devices,
 * opens one handle per device and, on each pass of UpdateKraken, reads a status frame and decodes
 * water temperature, fan speed and pump speed from it. It then writes LED, speed-profile and
 * override packages built from the per-cooler settings list. Per-cooler state lives in static
 * arrays indexed like KrakenCooler; IfKrakenCountsChange sizes them and UpdateKraken indexes them.
 * LED changes are found by comparing with a deep-cloned copy of the last settings list. Speed
 * writes are found by comparing with the last mode, manual speed and custom curve, and fan, pump
 * and water-temperature checks are registered as alert callbacks on a NotificationXMLRecord.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading;
using CAMV2.Core.KrakenFunctions;
using CAMV2.Core.XMLRecord;
using CAMV2.Data;
using MyComputer = CAMV2.Data.HardwareStructure.MyComputer;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Most state here is static, so it is shared by every instance; the instance adds only the
    /// detector whose computer model every method writes into, and the notification record.
    /// </summary>
    public class KrakenControl
    {
        /// <summary>
        /// Filled by SI_GetNumDevices in GetKrakenCountsAndDynamicID and forced to 0 when that call
        /// returns a nonzero code; UpdateKraken does nothing while it is 0.
        /// </summary>
        public static uint KrakenCount = 0;
        /// <summary>
        /// Copy of KrakenCount taken at the last setup in IfKrakenCountsChange, so it differs from
        /// KrakenCount once a later count finds a different number of devices.
        /// </summary>
        public static uint PreviousKrakenCount = 0;
        /// <summary>
        /// Lets GetKrakenCountsAndDynamicID run the full setup only on its first call.
        /// </summary>
        private static bool _firstRun = true;
        /// <summary>
        /// One handle per device index from SI_Open, kept so that the next setup can close every
        /// old handle before reopening.
        /// </summary>
        private static IntPtr[] _dynamicID = null;
        /// <summary>
        /// These four are out-parameters of SI_Write, SI_CheckRXQueue and SI_Read, overwritten by
        /// each call; ReadKraken reads a frame only when BytesInQueue is above 0.
        /// </summary>
        public static uint BytesWritten = 0;
        public static uint BytesInQueue = 0;
        public static uint QueueStatus = 0;
        public static uint BytesRead = 0;
        /// <summary>
        /// Gives access to _aComputer, whose KrakenCooler entries hold the packages, handles and
        /// readings that every method here reads or writes.
        /// </summary>
        private HardwareDetector.Computer _detector = null;
        public KrakenControl(HardwareDetector.Computer hd)
        {
            _detector = hd;
            // The colour list is static, so each new instance refills the same shared list.
            AddRainbowColors();
        }
        /// <summary>
        /// Advanced once per UpdateKraken pass by AddRainbowIndexCounter and reduced modulo 7 in
        /// SetRainbowColor before use.
        /// </summary>
        private static int _rainbowIndex = 0;
        private static List<RainbowColors> _rainbowColor = new List<RainbowColors>();
        private void AddRainbowColors()
        {
            // Clearing first keeps the shared list at exactly seven entries however many instances
            // are built, which the modulo 7 in SetRainbowColor depends on.
            _rainbowColor.Clear();
            _rainbowColor.Add(new RainbowColors(255, 0, 0));
            _rainbowColor.Add(new RainbowColors(255, 127, 0));
            _rainbowColor.Add(new RainbowColors(255, 255, 0));
            _rainbowColor.Add(new RainbowColors(0, 255, 0));
            _rainbowColor.Add(new RainbowColors(0, 0, 255));
            _rainbowColor.Add(new RainbowColors(127, 127, 255));
            _rainbowColor.Add(new RainbowColors(127, 0, 255));
        }

        private static string _krakenLedSettingsPath = "";
        private static KrakenXMLOverview _krakenSettings = null;
        /// <summary>
        /// Filled from the XML record during setup and applied to the coolers' LED packages by
        /// LoadIfKrakenLedSettingsExsits.
        /// </summary>
        private static List<KrakenXMLOverview> _krakenSettingsList = new List<KrakenXMLOverview>();
        /// <summary>
        /// Baseline for LED change detection. It holds a deep clone, so later edits the caller
        /// makes to its own list do not change the baseline.
        /// </summary>
        public static List<KrakenXMLOverview> PreviousKrakenSettingsList = new List<KrakenXMLOverview>();
        /// <summary>
        /// Sets one IfChangeLED flag per cooler: true when that cooler's LED settings differ from
        /// the baseline, false when they match. The baseline is updated as changes are seen.
        /// </summary>
        public void SetIfLEDSettingsChanged(List<KrakenXMLOverview> krakenSettingsList)
        {
            try
            {
                // On the first call, or when the list length changes, the whole list counts as
                // changed. For example, a 2-entry baseline and a 3-entry list give a fresh clone
                // and every flag set to true.
                if (PreviousKrakenSettingsList.Count == 0 || PreviousKrakenSettingsList.Count != krakenSettingsList.Count)
                {
                    PreviousKrakenSettingsList = DeepCloneHelper.DeepClone(krakenSettingsList);
                    // Bounded by KrakenCount rather than the list length, because IfChangeLED is
                    // sized to the opened coolers.
                    for (int i = 0; i < KrakenCount; i++)
                    {
                        IfChangeLED[i] = true;
                    }

                    RecordFlow.SaveDetectingKrakenLedSetting($"Check point 1");
                }
                else
                {
                    for (int i = 0; i < krakenSettingsList.Count; i++)
                    {
                        // Only the fields listed here take part; a change to any other field, such
                        // as StandardIsChecked, RainbowIsChecked or AutoModeTab, does not raise
                        // the LED flag.
                        if (PreviousKrakenSettingsList[i].Standard.R == krakenSettingsList[i].Standard.R &&
                            PreviousKrakenSettingsList[i].Standard.G == krakenSettingsList[i].Standard.G &&
                            PreviousKrakenSettingsList[i].Standard.B == krakenSettingsList[i].Standard.B &&
                            PreviousKrakenSettingsList[i].Breathing.R == krakenSettingsList[i].Breathing.R &&
                            PreviousKrakenSettingsList[i].Breathing.G == krakenSettingsList[i].Breathing.G &&
                            PreviousKrakenSettingsList[i].Breathing.B == krakenSettingsList[i].Breathing.B &&
                            PreviousKrakenSettingsList[i].HighTemperature.R == krakenSettingsList[i].HighTemperature.R &&
                            PreviousKrakenSettingsList[i].HighTemperature.G == krakenSettingsList[i].HighTemperature.G &&
                            PreviousKrakenSettingsList[i].HighTemperature.B == krakenSettingsList[i].HighTemperature.B &&
                            PreviousKrakenSettingsList[i].HighTemperatureValue == krakenSettingsList[i].HighTemperatureValue &&
                            PreviousKrakenSettingsList[i].BreathingSpeedValue == krakenSettingsList[i].BreathingSpeedValue &&
                            PreviousKrakenSettingsList[i].BlinkSpeedValue == krakenSettingsList[i].BlinkSpeedValue &&
                            PreviousKrakenSettingsList[i].BreathingIsChecked == krakenSettingsList[i].BreathingIsChecked &&
                            PreviousKrakenSettingsList[i].BlinkIsChecked == krakenSettingsList[i].BlinkIsChecked &&
                            PreviousKrakenSettingsList[i].Blink.R == krakenSettingsList[i].Blink.R &&
                            PreviousKrakenSettingsList[i].Blink.G == krakenSettingsList[i].Blink.G &&
                            PreviousKrakenSettingsList[i].Blink.B == krakenSettingsList[i].Blink.B &&
                            PreviousKrakenSettingsList[i].OffIsChecked == krakenSettingsList[i].OffIsChecked)
                        {
                            // A matching entry clears its flag. An index past the end of the flag
                            // array instead reallocates the array to the list length with every
                            // flag true.
                            if (i < IfChangeLED.Length) IfChangeLED[i] = false;
                            else
                            {
                                IfChangeLED = new bool[krakenSettingsList.Count];
                                for (int j = 0; j < krakenSettingsList.Count; j++) IfChangeLED[j] = true;
                                RecordFlow.SaveDetectingKrakenLedSetting($"list count != krakenSettings count point 1");
                            }
                        }
                        else
                        {
                            // Copies field by field into the existing baseline entry, so the next
                            // call compares against the values just seen.
                            PreviousKrakenSettingsList[i].Standard.R = krakenSettingsList[i].Standard.R;
                            PreviousKrakenSettingsList[i].Standard.G = krakenSettingsList[i].Standard.G;
                            PreviousKrakenSettingsList[i].Standard.B = krakenSettingsList[i].Standard.B;
                            PreviousKrakenSettingsList[i].Breathing.R = krakenSettingsList[i].Breathing.R;
                            PreviousKrakenSettingsList[i].Breathing.G = krakenSettingsList[i].Breathing.G;
                            PreviousKrakenSettingsList[i].Breathing.B = krakenSettingsList[i].Breathing.B;
                            PreviousKrakenSettingsList[i].HighTemperature.R = krakenSettingsList[i].HighTemperature.R;
                            PreviousKrakenSettingsList[i].HighTemperature.G = krakenSettingsList[i].HighTemperature.G;
                            PreviousKrakenSettingsList[i].HighTemperature.B = krakenSettingsList[i].HighTemperature.B;
                            PreviousKrakenSettingsList[i].HighTemperatureValue = krakenSettingsList[i].HighTemperatureValue;
                            PreviousKrakenSettingsList[i].BreathingSpeedValue = krakenSettingsList[i].BreathingSpeedValue;
                            PreviousKrakenSettingsList[i].BlinkSpeedValue = krakenSettingsList[i].BlinkSpeedValue;
                            PreviousKrakenSettingsList[i].BreathingIsChecked = krakenSettingsList[i].BreathingIsChecked;
                            PreviousKrakenSettingsList[i].BlinkIsChecked = krakenSettingsList[i].BlinkIsChecked;
                            PreviousKrakenSettingsList[i].Blink.R = krakenSettingsList[i].Blink.R;
                            PreviousKrakenSettingsList[i].Blink.G = krakenSettingsList[i].Blink.G;
                            PreviousKrakenSettingsList[i].Blink.B = krakenSettingsList[i].Blink.B;
                            PreviousKrakenSettingsList[i].OffIsChecked = krakenSettingsList[i].OffIsChecked;
                            // The flag array can be shorter than the list; in that case it is
                            // rebuilt at list length with every flag true, as in the matching
                            // branch.
                            if (i < IfChangeLED.Length)
                            {
                                IfChangeLED[i] = true;
                                RecordFlow.SaveDetectingKrakenLedSetting($"IfLEDSettingsChanged: {i} " +
                                                                     $"Kraken setting true, " +
                                                                     $"IfStdCheck: {krakenSettingsList[i].StandardIsChecked}, StdR: {krakenSettingsList[i].Standard.R}, StdG: {krakenSettingsList[i].Standard.G}, StdB: {krakenSettingsList[i].Standard.B}, " +
                                                                     $"IfBrthCheck: {krakenSettingsList[i].BreathingIsChecked}, BrthR: {krakenSettingsList[i].Breathing.R}, BrthG: {krakenSettingsList[i].Breathing.G}, BrthB: {krakenSettingsList[i].Breathing.B}, " +
                                                                     $"IfBlnkCheck: {krakenSettingsList[i].BlinkIsChecked}, BlnkR: {krakenSettingsList[i].Blink.R}, BlnkG: {krakenSettingsList[i].Blink.G}, BlnkB: {krakenSettingsList[i].Blink.B} ");
                            }
                            else
                            {
                                IfChangeLED = new bool[krakenSettingsList.Count];
                                for (int j = 0; j < krakenSettingsList.Count; j++) IfChangeLED[j] = true;
                                RecordFlow.SaveDetectingKrakenLedSetting($"list count != krakenSettings count point 2");
                            }

                        }
                    }
                }
            }
            catch
            {
                // Any exception during the comparison resets the baseline to a new clone and marks
                // every opened cooler as changed.
                RecordFlow.SaveDetectingKrakenLedSetting($"PreviousKrakenSettings count != krakenSettings count");
                PreviousKrakenSettingsList = DeepCloneHelper.DeepClone(krakenSettingsList);
                for (int i = 0; i < KrakenCount; i++)
                {
                    IfChangeLED[i] = true;
                }
            }
        }

        /// <summary>
        /// Copies each cooler's LED settings into RunTimePackage: bytes 1–3 main colour, 4–6
        /// breathing colour, 7–9 high-temperature colour, 10–12 the three values, and 13–16 the on
        /// and mode flags.
        /// </summary>
        public void SetSettingsToLEDPackage(List<KrakenXMLOverview> krakenSettingsList)
        {
            try
            {
                // Runs to KrakenCount. If the list is shorter, the index exception ends the loop
                // inside the empty catch, and coolers already handled keep their new bytes.
                for (int i = 0; i < KrakenCount; i++)
                {
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[1] = krakenSettingsList[i].Standard.R;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[2] = krakenSettingsList[i].Standard.G;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[3] = krakenSettingsList[i].Standard.B;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[4] = krakenSettingsList[i].Breathing.R;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[5] = krakenSettingsList[i].Breathing.G;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[6] = krakenSettingsList[i].Breathing.B;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[7] = krakenSettingsList[i].HighTemperature.R;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[8] = krakenSettingsList[i].HighTemperature.G;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[9] = krakenSettingsList[i].HighTemperature.B;
                    // These values are cast to byte, so only values from 0 to 255 reach the
                    // package unchanged.
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[10] = (byte)krakenSettingsList[i].HighTemperatureValue;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[11] = (byte)krakenSettingsList[i].BreathingSpeedValue;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[12] = (byte)krakenSettingsList[i].BlinkSpeedValue;
                    // Byte 13 is 1 unless OffIsChecked is exactly the string "true", in which case
                    // it is set to 0 below.
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[13] = 1;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[14] = krakenSettingsList[i].BreathingIsChecked ? (byte)1 : (byte)0;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[15] = krakenSettingsList[i].BlinkIsChecked ? (byte)1 : (byte)0;
                    _detector._aComputer.KrakenCooler[i].RunTimePackage[16] = 1;
                    // The high-temperature value also becomes the cooler's water-temperature alert
                    // limit, which WaterTempCheck reads.
                    _detector._aComputer.KrakenCooler[i].WaterTempNotifyUpperLimit = krakenSettingsList[i].HighTemperatureValue;
                    // With blink on, the blink colour replaces the main colour in bytes 1–3.
                    if (krakenSettingsList[i].BlinkIsChecked)
                    {
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[1] = krakenSettingsList[i].Blink.R;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[2] = krakenSettingsList[i].Blink.G;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[3] = krakenSettingsList[i].Blink.B;
                    }
                    if (krakenSettingsList[i].OffIsChecked == "true")
                    {
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[13] = 0;
                    }
                    // ChosenModeIndex mirrors the settings' AutoModeTab.
                    _detector._aComputer.KrakenCooler[i].ChosenModeIndex = krakenSettingsList[i].AutoModeTab;
                }
            }
            catch { }
        }
        // Read Led Settings XML File in to KrakenSetting
        public void LoadIfKrakenLedSettingsExsits()
        {
            try
            {
                // Starts from an empty list; XMLProcessHelper fills it by reference from the named
                // files.
                _krakenSettingsList.Clear();
                XMLProcessHelper.LoadXMLRecord<KrakenXMLOverview>(ref _krakenSettingsList, "KrakenSettingsV2.xml", "KrakenSettingsV2_damaged.xml");
                for (int i = 0; i < KrakenCount; i++)
                {
                    // A cooler with no stored entry keeps its current package bytes.
                    if (_krakenSettingsList.Count > i)
                    {
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[1] = _krakenSettingsList[i].Standard.R;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[2] = _krakenSettingsList[i].Standard.G;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[3] = _krakenSettingsList[i].Standard.B;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[4] = _krakenSettingsList[i].Breathing.R;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[5] = _krakenSettingsList[i].Breathing.G;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[6] = _krakenSettingsList[i].Breathing.B;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[7] = _krakenSettingsList[i].HighTemperature.R;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[8] = _krakenSettingsList[i].HighTemperature.G;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[9] = _krakenSettingsList[i].HighTemperature.B;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[10] = (byte)_krakenSettingsList[i].HighTemperatureValue;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[11] = (byte)_krakenSettingsList[i].BreathingSpeedValue;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[12] = (byte)_krakenSettingsList[i].BlinkSpeedValue;
                        // Same layout as SetSettingsToLEDPackage, except that byte 16 is not
                        // written here.
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[13] = 1;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[14] = _krakenSettingsList[i].BreathingIsChecked ? (byte)1 : (byte)0;
                        _detector._aComputer.KrakenCooler[i].RunTimePackage[15] = _krakenSettingsList[i].BlinkIsChecked ? (byte)1 : (byte)0;
                        _detector._aComputer.KrakenCooler[i].WaterTempNotifyUpperLimit = _krakenSettingsList[i].HighTemperatureValue;
                        if (_krakenSettingsList[i].BlinkIsChecked)
                        {
                            _detector._aComputer.KrakenCooler[i].RunTimePackage[1] = _krakenSettingsList[i].Blink.R;
                            _detector._aComputer.KrakenCooler[i].RunTimePackage[2] = _krakenSettingsList[i].Blink.G;
                            _detector._aComputer.KrakenCooler[i].RunTimePackage[3] = _krakenSettingsList[i].Blink.B;
                        }
                        if (_krakenSettingsList[i].OffIsChecked == "true")
                        {
                            _detector._aComputer.KrakenCooler[i].RunTimePackage[13] = 0;
                        }
                        _detector._aComputer.KrakenCooler[i].ChosenModeIndex = _krakenSettingsList[i].AutoModeTab;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds everything that depends on the device count: the flag arrays, the cooler
        /// models, the loaded LED settings, the device handles and the alert callbacks.
        /// </summary>
        public void IfKrakenCountsChange()
        {
            try
            {
                // Records the count this setup is built for; with a count of 0 nothing else
                // changes.
                PreviousKrakenCount = KrakenCount;
                if (KrakenCount != 0)
                {
                    // Every cooler starts marked for an LED write. IfWriteIsDone below starts all
                    // false, so the first UpdateKraken pass writes every package once.
                    IfChangeLED = new bool[KrakenCount];
                    for (int i = 0; i < KrakenCount; i++) IfChangeLED[i] = true;
                    // BuildKraken must come before the load and the opens, because both write into
                    // KrakenCooler entries.
                    _detector.BuildKraken(KrakenCount);
                    LoadIfKrakenLedSettingsExsits();
                    // Handles from an earlier setup are closed one by one with a pause in between;
                    // a failure on one close is ignored and the loop goes on.
                    if (_dynamicID != null)
                    {
                        foreach (var deviceID in _dynamicID)
                        {
                            try
                            {
                                KrakenAPI.SI_Close(deviceID);
                                Thread.Sleep(150);
                            }
                            catch { }
                        }
                    }
                    // The new arrays are zero-filled, so PreviMode and PreviManualSpeed start at 0
                    // for every cooler.
                    _dynamicID = new IntPtr[KrakenCount];
                    PreviMode = new int[KrakenCount];
                    PreviManualSpeed = new int[KrakenCount];
                    PreviCustomNodes = new PreviCustom[KrakenCount];
                    IfWriteIsDone = new bool[KrakenCount];
                    for (uint i = 0; i < KrakenCount; i++)
                    {
                        PreviCustomNodes[i] = new PreviCustom();
                        _dynamicID[i] = new IntPtr();
                        // Opens device i and stores its handle on the matching cooler; ReadKraken
                        // and WritePackage use that cooler field, not _dynamicID.
                        KrakenAPI.SI_Open(i, ref _dynamicID[i]);
                        _detector._aComputer.KrakenCooler[i].DynamicID = _dynamicID[i];
                        Thread.Sleep(200);
                    }
                    // Sets the read and write timeouts of 1000 after all devices are open.
                    KrakenAPI.SI_SetTimeouts(1000, 1000);
                    // Registers the alert callbacks again and restarts the fan and pump warm-up
                    // counters.
                    AddKrakenNotification();
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        public void GetKrakenCountsAndDynamicID()
        {
            try
            {
                // A nonzero return code counts as no devices at all.
                if (KrakenAPI.SI_GetNumDevices(ref KrakenCount) != 0) KrakenCount = 0;
                // Only the first call runs the setup; later calls refresh KrakenCount alone, and
                // the arrays stay sized for PreviousKrakenCount until IfKrakenCountsChange runs
                // again.
                if (_firstRun)
                {
                    _firstRun = false;
                    IfKrakenCountsChange();
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Warm-up counters for FanCheck and PumpCheck; AddKrakenNotification resets both to 0.
        /// </summary>
        private static int FanCheckCounter = 0;
        private static int PumpCheckCounter = 0;

        /// <summary>
        /// Alert callback for KrakenFan: after the warm-up, it reports each cooler's fan speed to
        /// the notifier and records whether that speed was within the lower limit.
        /// </summary>
        private void FanCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                if (_storeItem.Key == DataXMLRecord.AlertType.KrakenFan)
                {
                    string _alert = null;
                    // The counter stops at 7 and checks start once it passes 4. Calls 1 to 4 only
                    // count up, and the fifth call after a reset is the first that checks.
                    if (FanCheckCounter < 7) FanCheckCounter++;
                    if (FanCheckCounter > 4)
                    {
                        // The status array is created on first use with one entry per cooler, all
                        // true. It is stored on the AlertLimit object, so it persists between
                        // calls.
                        if (_storeItem.Value.IfPreviStatusInLimitArray == null)
                        {
                            _storeItem.Value.IfPreviStatusInLimitArray = new bool[_detector._aComputer.KrakenCooler.Length];
                            _notification.SetBoolArrayTrue(_storeItem.Value.IfPreviStatusInLimitArray);
                        }
                        int i = 0;
                        foreach (var item in _detector._aComputer.KrakenCooler)
                        {
                            // Each cooler pushes its own lower limit through UpdateAlertLimit
                            // before its reading is handled.
                            _notification.UpdateAlertLimit(DataXMLRecord.AlertType.KrakenFan, new AlertLimit { UpperAlertValue = 100000, LowerAlertValue = item.FanRpmNotifyLowerLimit, IfPreviStatusInLimit = true });
                            _alert = item.Name;
                            // A notification is sent only when the cooler has fan alerts enabled,
                            // but the status below is updated either way.
                            if (item.FanNotification)
                            {
                                _notification.Notifications(this, new AlertChangeArgs
                                {
                                    Type = DataXMLRecord.AlertType.KrakenFan,
                                    Name = _alert,
                                    Value = item.FanSpeed,
                                    Limit = new AlertLimit
                                    {
                                        UpperAlertValue = _storeItem.Value.UpperAlertValue,
                                        LowerAlertValue = _storeItem.Value.LowerAlertValue,
                                        IfPreviStatusInLimit = _storeItem.Value.IfPreviStatusInLimitArray[i],
                                    },
                                });
                            }
                            // In limit means strictly above the lower value: with a limit of 400,
                            // a speed of 400 is recorded as false.
                            if (item.FanSpeed > _storeItem.Value.LowerAlertValue) _storeItem.Value.IfPreviStatusInLimitArray[i] = true;
                            else _storeItem.Value.IfPreviStatusInLimitArray[i] = false;
                            // i keeps the position in KrakenCooler so each cooler uses its own
                            // status entry.
                            i++;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Alert callback for KrakenPump, with the same warm-up, status array and per-cooler flow
        /// as FanCheck, applied to pump speed and the pump lower limit.
        /// </summary>
        private void PumpCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                if (_storeItem.Key == DataXMLRecord.AlertType.KrakenPump)
                {
                    string _alert = null;
                    if (PumpCheckCounter < 7) PumpCheckCounter++;
                    // As in FanCheck, the fifth call after a reset is the first to check.
                    if (PumpCheckCounter > 4) { 
                        if (_storeItem.Value.IfPreviStatusInLimitArray == null)
                        {
                            _storeItem.Value.IfPreviStatusInLimitArray = new bool[_detector._aComputer.KrakenCooler.Length];
                            _notification.SetBoolArrayTrue(_storeItem.Value.IfPreviStatusInLimitArray);
                        }
                        int i = 0;
                        foreach (var item in _detector._aComputer.KrakenCooler)
                        {
                            _notification.UpdateAlertLimit(DataXMLRecord.AlertType.KrakenPump, new AlertLimit { UpperAlertValue = 100000, LowerAlertValue = item.PumpRpmNotifyLowerLimit, IfPreviStatusInLimit = true});
                            _alert = item.Name;
                            if (item.PumpNotification)
                            {
                               _notification.Notifications(this, new AlertChangeArgs
                                {
                                    Type = DataXMLRecord.AlertType.KrakenPump,
                                    Name = _alert,
                                    Value = item.PumpSpeed,
                                    Limit = new AlertLimit
                                    {
                                        UpperAlertValue = _storeItem.Value.UpperAlertValue,
                                        LowerAlertValue = _storeItem.Value.LowerAlertValue,
                                        IfPreviStatusInLimit = _storeItem.Value.IfPreviStatusInLimitArray[i],
                                    },
                                });
                            }
                            // Strictly above the lower value counts as in limit.
                            if (item.PumpSpeed > _storeItem.Value.LowerAlertValue) _storeItem.Value.IfPreviStatusInLimitArray[i] = true;
                            else _storeItem.Value.IfPreviStatusInLimitArray[i] = false;
                            i++;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Alert callback for KrakenWaterTemp. It has no warm-up counter, so it checks from the
        /// first call.
        /// </summary>
        private void WaterTempCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                if (_storeItem.Key == DataXMLRecord.AlertType.KrakenWaterTemp)
                {
                    if (_storeItem.Value.IfPreviStatusInLimitArray == null)
                    {
                        _storeItem.Value.IfPreviStatusInLimitArray = new bool[_detector._aComputer.KrakenCooler.Length];
                        _notification.SetBoolArrayTrue(_storeItem.Value.IfPreviStatusInLimitArray);
                    }
                    int i = 0;
                    string _alert = null;
                    foreach (var item in _detector._aComputer.KrakenCooler)
                    {
                        // The upper limit comes from the cooler's WaterTempNotifyUpperLimit, which
                        // SetSettingsToLEDPackage, SetKrakenNotifySetting and
                        // SetWaterTempUpperLimit set.
                        _notification.UpdateAlertLimit(DataXMLRecord.AlertType.KrakenWaterTemp, new AlertLimit { UpperAlertValue = item.WaterTempNotifyUpperLimit, LowerAlertValue = 0, });
                        _alert = item.Name;

                        if (item.WaterTempNotification)
                        {
                            _notification.Notifications(this, new AlertChangeArgs
                            {
                                Type = DataXMLRecord.AlertType.KrakenWaterTemp,
                                Name = _alert,
                                Value = item.WaterTemperature,
                                Limit = new AlertLimit
                                {
                                    UpperAlertValue = _storeItem.Value.UpperAlertValue,
                                    LowerAlertValue = _storeItem.Value.LowerAlertValue,
                                    IfPreviStatusInLimit = _storeItem.Value.IfPreviStatusInLimitArray[i],
                                },
                            });
                        }
                        // In limit means strictly below the upper value: with a limit of 40, a
                        // temperature of 40 is recorded as false.
                        if (item.WaterTemperature < _storeItem.Value.UpperAlertValue ) _storeItem.Value.IfPreviStatusInLimitArray[i] = true;
                        else _storeItem.Value.IfPreviStatusInLimitArray[i] = false;
                        i++;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the starting fan limit and registers FanCheck as the callback for KrakenFan.
        /// </summary>
        public void AddFanNotification(int fanLowerLimit)
        {
            _notification.SetAlertLimit(DataXMLRecord.AlertType.KrakenFan, new AlertLimit { UpperAlertValue = 100000, LowerAlertValue = fanLowerLimit, IfPreviStatusInLimit = true });
            Action<KeyValuePair<DataXMLRecord.AlertType, AlertLimit>> dele = FanCheck;
            _notification.AddCofResposity(DataXMLRecord.AlertType.KrakenFan, dele);
        }
        /// <summary>
        /// Sets the starting pump limit and registers PumpCheck as the callback for KrakenPump.
        /// </summary>
        public void AddPumpNotification(int pumpLowerLimit)
        {
            _notification.SetAlertLimit(DataXMLRecord.AlertType.KrakenPump, new AlertLimit { UpperAlertValue = 100000, LowerAlertValue = pumpLowerLimit, IfPreviStatusInLimit = true});
            Action<KeyValuePair<DataXMLRecord.AlertType, AlertLimit>> dele = PumpCheck;
            _notification.AddCofResposity(DataXMLRecord.AlertType.KrakenPump, dele);
        }
        /// <summary>
        /// Sets the starting water-temperature limit and registers WaterTempCheck as the callback
        /// for KrakenWaterTemp.
        /// </summary>
        public void AddWaterTempNotification(double waterTempUpperLimit)
        {
            _notification.SetAlertLimit(DataXMLRecord.AlertType.KrakenWaterTemp, new AlertLimit { UpperAlertValue = waterTempUpperLimit, LowerAlertValue = 0, IfPreviStatusInLimit = true});
            Action<KeyValuePair<DataXMLRecord.AlertType, AlertLimit>> dele = WaterTempCheck;
            _notification.AddCofResposity(DataXMLRecord.AlertType.KrakenWaterTemp, dele);
        }

        /// <summary>
        /// Resetting the counters restarts the fan and pump warm-up after each setup. The
        /// registered defaults are 400 for pump and fan and 40 for water temperature.
        /// </summary>
        public void AddKrakenNotification()
        {
            FanCheckCounter = PumpCheckCounter = 0;
            AddPumpNotification(400);
            AddWaterTempNotification(40);
            AddFanNotification(400);
        }
        /// <summary>
        /// One notification record per instance, shared by the Add methods and the three check
        /// callbacks.
        /// </summary>
        private NotificationXMLRecord _notification = new NotificationXMLRecord();
        /// <summary>
        /// Copies the alert switches and limits into the cooler at position which; an index out of
        /// range is swallowed.
        /// </summary>
        public void SetKrakenNotifySetting(KrakenNotifySettingXMLStructure krakenSettings, int which)
        {
            try
            {
                _detector._aComputer.KrakenCooler[which].PumpNotification = krakenSettings.PumpNotify;
                _detector._aComputer.KrakenCooler[which].WaterTempNotification = krakenSettings.WaterTempNotify;
                _detector._aComputer.KrakenCooler[which].FanNotification = krakenSettings.FanNotify;
                _detector._aComputer.KrakenCooler[which].PumpRpmNotifyLowerLimit = krakenSettings.PumpRpmLowerLimit;
                _detector._aComputer.KrakenCooler[which].WaterTempNotifyUpperLimit = krakenSettings.WaterTempUpperLimit;
                _detector._aComputer.KrakenCooler[which].FanRpmNotifyLowerLimit = krakenSettings.FanRpmLowerLimit;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Writes the current rainbow colour into bytes 1–3 and sets the flags for a plain colour.
        /// </summary>
        public void SetRainbowColor(ref MyComputer _data, int which)
        {
            try
            {
                // The index wraps over the seven colours that the constructor fills (AddRainbowColors).
                _rainbowIndex = _rainbowIndex % 7;
                _data.KrakenCooler[which].RunTimePackage[1] = _rainbowColor[_rainbowIndex].R;
                _data.KrakenCooler[which].RunTimePackage[2] = _rainbowColor[_rainbowIndex].G;
                _data.KrakenCooler[which].RunTimePackage[3] = _rainbowColor[_rainbowIndex].B;
                _data.KrakenCooler[which].RunTimePackage[13] = 1;
                // Clears bytes 14 and 15, which SetSettingsToLEDPackage fills from
                // BreathingIsChecked and BlinkIsChecked.
                _data.KrakenCooler[which].RunTimePackage[14] = 0;
                _data.KrakenCooler[which].RunTimePackage[15] = 0;
            }
            catch { }
        }

        /// <summary>
        /// Called once at the end of every UpdateKraken pass, so every rainbow cooler shows the
        /// same colour within a pass.
        /// </summary>
        public void AddRainbowIndexCounter()
        {
            try
            {
                _rainbowIndex++;
            }
            catch { }
        }

        /// <summary>
        /// Whole degrees come from byte 10 and tenths from byte 14: bytes 30 and 5 give 30.5.
        /// </summary>
        public void GetTemperature(ref MyComputer _data, int which)
        {
            try { _data.KrakenCooler[which].WaterTemperature = _data.KrakenCooler[which].ReadBytes[10] + (_data.KrakenCooler[which].ReadBytes[14] / 10.0); }
            catch { }
        }
        /// <summary>
        /// Big-endian value from bytes 0 and 1: 3 and 32 give 3*256+32 = 800.
        /// </summary>
        public void GetFanSpeed(ref MyComputer _data, int which)
        {
            try { _data.KrakenCooler[which].FanSpeed = (_data.KrakenCooler[which].ReadBytes[0] * 256) + _data.KrakenCooler[which].ReadBytes[1]; }
            catch { }
        }
        /// <summary>
        /// Big-endian value from bytes 8 and 9, decoded the same way as the fan speed.
        /// </summary>
        public void GetPumpSpeed(ref MyComputer _data, int which)
        {
            try { _data.KrakenCooler[which].PumpSpeed = (_data.KrakenCooler[which].ReadBytes[8] * 256) + _data.KrakenCooler[which].ReadBytes[9]; }
            catch { }
        }
        /// <summary>
        /// Unlike the other setters, this has no try block, so an index out of range reaches the
        /// caller.
        /// </summary>
        public void SetWaterTempUpperLimit(int which, double waterTempUpperLimit)
        {
            _detector._aComputer.KrakenCooler[which].WaterTempNotifyUpperLimit = waterTempUpperLimit;
        }

        /// <summary>
        /// Sets the breathing and blink flags directly and takes the cooler out of rainbow mode.
        /// </summary>
        public void SetLedLightMode(ref MyComputer _data, int which, byte fadeOnOff, byte throbOnOff)
        {
            try
            {
                _data.KrakenCooler[which].RunTimePackage[13] = 1;
                _data.KrakenCooler[which].RunTimePackage[14] = fadeOnOff;
                _data.KrakenCooler[which].RunTimePackage[15] = throbOnOff;
                _data.KrakenCooler[which].RunTimePackage[16] = 1;
                _data.KrakenCooler[which].IfRainbowColor = false;
            }
            catch { }
        }

        /// <summary>
        /// Marks the cooler as rainbow and clears bytes 14 and 15. UpdateKraken uses IfRainbowColor
        /// on a later pass to restore the settings colours.
        /// </summary>
        public void SetRainbowColorOn(ref MyComputer _data, int which)
        {
            try
            {
                _data.KrakenCooler[which].IfRainbowColor = true;
                _data.KrakenCooler[which].RunTimePackage[13] = 1;
                _data.KrakenCooler[which].RunTimePackage[14] = 0;
                _data.KrakenCooler[which].RunTimePackage[15] = 0;
                _data.KrakenCooler[which].RunTimePackage[16] = 1;
            }
            catch { }
        }

        /// <summary>
        /// Writes only the main colour bytes 1–3 and leaves every flag unchanged.
        /// </summary>
        public void SetLEDColor(ref MyComputer _data, int which, byte r, byte g, byte b)
        {
            try
            {
                _data.KrakenCooler[which].RunTimePackage[1] = r;
                _data.KrakenCooler[which].RunTimePackage[2] = g;
                _data.KrakenCooler[which].RunTimePackage[3] = b;
            }
            catch { }
        }
        /// <summary>
        /// Byte 11 is the same slot that SetSettingsToLEDPackage fills from BreathingSpeedValue.
        /// </summary>
        public void SetLedFadeColor(ref MyComputer _data, int which, byte fadeR, byte fadeG, byte fadeB, byte fadeInterval)
        {
            try
            {
                _data.KrakenCooler[which].RunTimePackage[4] = fadeR;
                _data.KrakenCooler[which].RunTimePackage[5] = fadeG;
                _data.KrakenCooler[which].RunTimePackage[6] = fadeB;
                _data.KrakenCooler[which].RunTimePackage[11] = fadeInterval;
            }
            catch { }
        }
        /// <summary>
        /// Writes OffTime to byte 12 and OnTime to byte 11, the blink-speed and breathing-speed
        /// slots, and leaves byte 15 unchanged.
        /// </summary>
        public void SetLedThrob(ref MyComputer _data, int which, byte OffTime, byte OnTime)
        {
            try
            {
                _data.KrakenCooler[which].RunTimePackage[13] = 1;
                _data.KrakenCooler[which].RunTimePackage[14] = 0;
                _data.KrakenCooler[which].RunTimePackage[16] = 1;
                _data.KrakenCooler[which].RunTimePackage[12] = OffTime;
                _data.KrakenCooler[which].RunTimePackage[11] = OnTime;
            }
            catch { }
        }
        /// <summary>
        /// Byte 10 is the same slot that SetSettingsToLEDPackage fills from HighTemperatureValue.
        /// </summary>
        public void SetLedHighTemperatureColor(ref MyComputer _data, int which, byte highTempR, byte highTempG, byte highTempB, byte highTempLimit)
        {
            try
            {
                _data.KrakenCooler[which].RunTimePackage[7] = highTempR;
                _data.KrakenCooler[which].RunTimePackage[8] = highTempG;
                _data.KrakenCooler[which].RunTimePackage[9] = highTempB;
                _data.KrakenCooler[which].RunTimePackage[10] = highTempLimit;
            }
            catch { }
        }

        /// <summary>
        /// Speeds below 30 are raised to 30, so 20 becomes 30. The same value goes into byte 1 of
        /// both the fan and the pump override packages.
        /// </summary>
        public void SetOverrideFanPumpSpeed(ref MyComputer _data, int which, byte percent)
        {
            try
            {
                if (percent < 30) percent = 30;
                _data.KrakenCooler[which].OverridePumpPackage[1] = percent;
                _data.KrakenCooler[which].OverrideFanPackage[1] = percent;
            }
            catch { }
        }
        /// <summary>
        /// Fixed manual profile: bytes 2–7 hold 20, 60 and four zeros, and the one speed is
        /// repeated in bytes 8–13.
        /// </summary>
        public void SetFanSpeed(ref MyComputer _data, int which, byte percent)
        {
            try
            {
                _data.KrakenCooler[which].ProfilePackageFanRPM[2] = 20;
                _data.KrakenCooler[which].ProfilePackageFanRPM[3] = 60;
                _data.KrakenCooler[which].ProfilePackageFanRPM[4] = 0;
                _data.KrakenCooler[which].ProfilePackageFanRPM[5] = 0;
                _data.KrakenCooler[which].ProfilePackageFanRPM[6] = 0;
                _data.KrakenCooler[which].ProfilePackageFanRPM[7] = 0;
                _data.KrakenCooler[which].ProfilePackageFanRPM[8] = percent;
                _data.KrakenCooler[which].ProfilePackageFanRPM[9] = percent;
                _data.KrakenCooler[which].ProfilePackageFanRPM[10] = percent;
                _data.KrakenCooler[which].ProfilePackageFanRPM[11] = percent;
                _data.KrakenCooler[which].ProfilePackageFanRPM[12] = percent;
                _data.KrakenCooler[which].ProfilePackageFanRPM[13] = percent;
            }
            catch { }
        }
        /// <summary>
        /// Bytes 2–7 hold 30 to 55 in steps of 5. Bytes 8–13 take custom[3..8] in custom mode, or
        /// percent[6..11] otherwise.
        /// </summary>
        public void SetProfilePackage(ref MyComputer _data, int which, byte[] percent, int[] custom, bool ifCustomMode)
        {
            try
            {
                _data.KrakenCooler[which].ProfilePackageFanRPM[2] = 30;
                _data.KrakenCooler[which].ProfilePackageFanRPM[3] = 35;
                _data.KrakenCooler[which].ProfilePackageFanRPM[4] = 40;
                _data.KrakenCooler[which].ProfilePackageFanRPM[5] = 45;
                _data.KrakenCooler[which].ProfilePackageFanRPM[6] = 50;
                _data.KrakenCooler[which].ProfilePackageFanRPM[7] = 55;
                if (ifCustomMode)
                {
                    // A custom array shorter than 9 throws here; the catch leaves bytes 2–7
                    // already written.
                    _data.KrakenCooler[which].ProfilePackageFanRPM[8] = (byte)custom[3];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[9] = (byte)custom[4];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[10] = (byte)custom[5];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[11] = (byte)custom[6];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[12] = (byte)custom[7];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[13] = (byte)custom[8];
                }
                else
                {
                    _data.KrakenCooler[which].ProfilePackageFanRPM[8] = percent[6];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[9] = percent[7];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[10] = percent[8];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[11] = percent[9];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[12] = percent[10];
                    _data.KrakenCooler[which].ProfilePackageFanRPM[13] = percent[11];
                }
            }
            catch { }
        }
        /// <summary>
        /// Sets only the model's mode index; no package bytes change.
        /// </summary>
        public void SetChosenMode(ref MyComputer _data, int which, int chosenMode)
        {
            try { _data.KrakenCooler[which].ChosenModeIndex = chosenMode; }
            catch { }
        }
        /// <summary>
        /// Per-cooler baselines and flags, indexed like KrakenCooler and reallocated by
        /// IfKrakenCountsChange; UpdateSpeed and UpdateKraken compare against them to decide what
        /// to write.
        /// </summary>
        public static int[] PreviMode = null;
        public static int[] PreviManualSpeed = null;
        public static PreviCustom[] PreviCustomNodes = null;
        public static bool[] IfWriteIsDone = null;
        public static bool[] IfChangeLED = null;

        /// <summary>
        /// Reports whether two curves differ in length or in any element.
        /// </summary>
        public bool IfCustomNodesDifferent(int[] nowNodes, int[] previNodes)
        {
            if (previNodes.Length != nowNodes.Length) return true;
            else
            {
                for (int i = 0; i < previNodes.Length; i++)
                {
                    if (nowNodes[i] != previNodes[i]) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Raises each node to at least the node before it, in place, so the curve never falls.
        /// Because foreach over an array reads the current elements, a raised value carries
        /// forward: {50,20,10} becomes {50,50,50}.
        /// </summary>
        public void AdjustCustomModeValue(byte[] customMode)
        {
            int i = 1;
            foreach (byte node in customMode)
            {
                if (i < customMode.Length)
                {
                    if (node > customMode[i]) customMode[i] = node;
                    i++;
                }
            }
        }

        /// <summary>
        /// Finds the speed for the current temperature from a curve with one node per band of
        /// setpExtent degrees, and writes it to SetSpeedPercent and to both override packages.
        /// </summary>
        public void SetProfilePackageInMode(ref MyComputer data, int which, int levels, int setpExtent, byte[] defaultMode, byte[] customMode, bool ifCustomMode, string SpeedChangeWith)
        {
            if (ifCustomMode) AdjustCustomModeValue(customMode);
            int temp;
            double tempVale = data.KrakenCooler[which].WaterTemperature;
            // "CPU" uses the average CPU temperature. With no CPUs the average is 0/0, which is
            // NaN, so no band matches.
            if (SpeedChangeWith == "CPU")
            {
                double _tempValue = 0;
                for (int j = 0; j < data.CPUs.Length; j++)
                {
                    _tempValue += data.CPUs[j].Temperature;
                }
                tempVale = _tempValue / data.CPUs.Length;
            }
            else if (SpeedChangeWith == "GPU")
            {
                // "GPU" averages only readings other than -1 and 0. If none qualify the result is
                // 0, and with no GPUs the water temperature stays in use.
                if (data.GPUs != null && data.GPUs.Length > 0)
                {
                    double _tempValue = 0;
                    int _count = 0;
                    for (int j = 0; j < data.GPUs.Length; j++)
                    {
                        if (data.GPUs[j].Temperature != -1 && data.GPUs[j].Temperature != 0)
                        {
                            _tempValue += data.GPUs[j].Temperature;
                            _count++;
                        }
                    }
                    tempVale = _tempValue / (_count > 0 ? _count : 1);
                }
            }
            // Band i covers from i*setpExtent up to, but not including, the next multiple. A
            // temperature below 0 or at or above levels*setpExtent matches nothing and leaves the
            // overrides as they were.
            for (int i = 0; i < levels; i++)
            {
                temp = i * setpExtent;
                // With a step of 5, a temperature of 32.4 falls in band 6, from 30 to 35, and
                // takes node 6.
                if (tempVale >= temp && tempVale < (temp + setpExtent))
                {
                    if (ifCustomMode)
                    {
                        data.KrakenCooler[which].SetSpeedPercent = customMode[i].ToString();
                        SetOverrideFanPumpSpeed(ref data, which, customMode[i]);
                    }
                    else
                    {
                        data.KrakenCooler[which].SetSpeedPercent = defaultMode[i].ToString();
                        SetOverrideFanPumpSpeed(ref data, which, defaultMode[i]);
                    }
                    // Only the first matching band is used.
                    break;
                }
            }
        }

        /// <summary>
        /// One pass of the cooler loop over every open cooler: reads its readings, applies its
        /// settings to its packages and writes each package whose content is due. The LED package
        /// is written when the LED settings changed (IfChangeLED) or, in rainbow mode, every pass
        /// with the next colour. The speed profile is written when the mode, the manual speed or the
        /// custom curve changed; the fan and pump override when the speed for the current
        /// temperature changed. All of them are written once after the cooler is opened
        /// (IfWriteIsDone), as an unchanged settings list clears the marks of the reopen. Modes are the
        /// V2 codes (manual, silent, performance); any other mode follows the custom curve
        /// CustomerMode. Every curve has one speed for each 5 degrees.
        /// </summary>
        public void UpdateKraken(List<KrakenXMLOverview> krakenSettingsList)
        {
            // Nothing is done until a count and cooler models exist.
            if (KrakenCount == 0 || _detector._aComputer.KrakenCooler == null) return;
            // With an empty list the LED flags keep their values and the packages are not
            // refilled.
            if (krakenSettingsList.Count > 0)
            {
                // Change detection must run before the packages are refilled, and both happen for
                // every cooler before any write below.
                SetIfLEDSettingsChanged(krakenSettingsList);
                SetSettingsToLEDPackage(krakenSettingsList);
            }
            for (int i = 0; i < _detector._aComputer.KrakenCooler.Length; i++)
            {
                var cooler = _detector._aComputer.KrakenCooler[i];
                // Reading first gives SetProfilePackageInMode a fresh water temperature.
                ReadKraken(i);
                // A rainbow cooler writes its LED package on every pass, overriding the settings
                // colours just copied into bytes 1–3.
                if (i < krakenSettingsList.Count && krakenSettingsList[i].RainbowIsChecked)
                {
                    SetRainbowColorOn(ref _detector._aComputer, i);
                    SetRainbowColor(ref _detector._aComputer, i);
                    WritePackage(i, cooler.RunTimePackage);
                }
                else if (IfChangeLED[i] || cooler.IfRainbowColor || !IfWriteIsDone[i])
                {
                    // IfRainbowColor still set means the cooler was in rainbow mode on an earlier
                    // pass; this write puts back the settings colours that SetSettingsToLEDPackage
                    // wrote on this pass.
                    cooler.IfRainbowColor = false;
                    WritePackage(i, cooler.RunTimePackage);
                    IfChangeLED[i] = false;
                }
                // A cooler without a settings entry gets no speed update, yet it is still marked
                // as written.
                if (i < krakenSettingsList.Count) UpdateSpeed(krakenSettingsList[i], i);
                IfWriteIsDone[i] = true;
            }
            // Advances the rainbow colour once per pass, after all coolers have used the same
            // index.
            AddRainbowIndexCounter();
        }

        /// <summary>
        /// Updates one cooler's profile and override packages from its settings, writing each one
        /// only when its content changed.
        /// </summary>
        private void UpdateSpeed(KrakenXMLOverview settings, int which)
        {
            var cooler = _detector._aComputer.KrakenCooler[which];
            int mode = settings.AutoModeTab;
            // Silent and performance modes use fixed curves from ConstStrings; any other mode gets
            // no table.
            byte[] table = mode == ConstStrings.V2KrakenSilentMode ? ConstStrings.KrakenSilentSpeedLevels
                : mode == ConstStrings.V2KrakenPerformanceMode ? ConstStrings.KrakenPerformanceSpeedLevels : null;
            // A mode that is neither manual nor a table mode counts as custom.
            bool ifCustomMode = mode != ConstStrings.V2KrakenManualMode && table == null;
            // A missing curve counts as empty, so custom mode then matches no band and changes no
            // override.
            int[] custom = settings.CustomerMode ?? new int[0];
            // On the first pass after opening, !IfWriteIsDone short-circuits the other tests, and
            // the write below stores the baseline that later passes compare against.
            bool profileChanged = !IfWriteIsDone[which] || PreviMode[which] != mode
                || (mode == ConstStrings.V2KrakenManualMode && PreviManualSpeed[which] != settings.ManualRPMValue)
                || (ifCustomMode && IfCustomNodesDifferent(custom, PreviCustomNodes[which].Custom));
            // Snapshot of the override speeds taken before this pass changes them, so a change can
            // be detected below.
            byte previFan = cooler.OverrideFanPackage[1];
            byte previPump = cooler.OverridePumpPackage[1];
            if (mode == ConstStrings.V2KrakenManualMode)
            {
                // Manual mode writes the fixed manual profile and uses the same value for the
                // overrides, where values below 30 are raised to 30.
                SetFanSpeed(ref _detector._aComputer, which, (byte)settings.ManualRPMValue);
                SetOverrideFanPumpSpeed(ref _detector._aComputer, which, (byte)settings.ManualRPMValue);
                cooler.SetSpeedPercent = settings.ManualRPMValue.ToString();
            }
            else
            {
                // nodes is a fresh copy in custom mode, so AdjustCustomModeValue does not change
                // settings.CustomerMode or the stored baseline.
                byte[] nodes = ifCustomMode ? Array.ConvertAll(custom, node => (byte)node) : table;
                // In custom mode table is null, but SetProfilePackage reads custom instead; in the
                // table modes it reads the table.
                SetProfilePackage(ref _detector._aComputer, which, table, custom, ifCustomMode);
                // One curve node per 5 degrees, with as many bands as there are nodes.
                SetProfilePackageInMode(ref _detector._aComputer, which, nodes.Length, 5, table, nodes, ifCustomMode, settings.SpeedChangeWith);
            }
            if (profileChanged)
            {
                // Baselines are stored only when the profile is written.
                WritePackage(which, cooler.ProfilePackageFanRPM);
                PreviMode[which] = mode;
                PreviManualSpeed[which] = settings.ManualRPMValue;
                // A clone, so later edits to the settings' curve do not change the baseline.
                PreviCustomNodes[which].Custom = (int[])custom.Clone();
            }
            // The overrides are written when the profile changed, or when this pass picked a
            // different speed for the current temperature.
            if (profileChanged || cooler.OverrideFanPackage[1] != previFan || cooler.OverridePumpPackage[1] != previPump)
            {
                WritePackage(which, cooler.OverrideFanPackage);
                WritePackage(which, cooler.OverridePumpPackage);
            }
        }

        /// <summary>
        /// Reads the cooler's frame when its queue holds one, and takes the water temperature, fan
        /// and pump speeds from it.
        /// </summary>
        private void ReadKraken(int which)
        {
            var cooler = _detector._aComputer.KrakenCooler[which];
            // The conditions short-circuit: the queue must be checked successfully and hold bytes,
            // and the read must return 0. If not, the readings keep their previous values.
            if (KrakenAPI.SI_CheckRXQueue(cooler.DynamicID, ref BytesInQueue, ref QueueStatus) == 0 && BytesInQueue > 0 &&
                KrakenAPI.SI_Read(cooler.DynamicID, cooler.ReadBytes, (uint)cooler.ReadBytes.Length, ref BytesRead, IntPtr.Zero) == 0)
            {
                GetTemperature(ref _detector._aComputer, which);
                GetFanSpeed(ref _detector._aComputer, which);
                GetPumpSpeed(ref _detector._aComputer, which);
            }
        }

        private void WritePackage(int which, byte[] package)
        {
            // Sends the whole array through the cooler's handle; BytesWritten receives the count
            // reported by the call.
            KrakenAPI.SI_Write(_detector._aComputer.KrakenCooler[which].DynamicID, package, (uint)package.Length, ref BytesWritten, IntPtr.Zero);
        }
    }
}
