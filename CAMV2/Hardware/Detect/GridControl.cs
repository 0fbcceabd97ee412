using System;
using System.Collections.Generic;
using System.Threading;
using CAMV2.Core.XMLRecord;
using MyProtocol;
using GridPlus = CAMV2.Data.HardwareStructure.GridPlus;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// The fan hubs, found through MyProtocol. Each second the loop reads every channel into
    /// GridFanHub, turns the saved settings into a speed per fan and writes the speeds that
    /// changed. In the per-channel arrays of GridPlus, channel 0 is the hub's input and channels
    /// 1 to 6 its fans; the fan notification arrays and the channel arrays of the settings are
    /// indexed by fan, 0 for fan 1.
    /// </summary>
    public class GridControl
    {
        public const int FanCount = 6;

        /// <summary>
        /// A read request is { ReadCommand, channel }, answered by six bytes: RPM, voltage in
        /// hundredths of a volt and current in milliamperes, each a big-endian 16-bit value. A
        /// speed is set with { SetSpeedCommand, channel, percent }.
        /// </summary>
        public const byte ReadCommand = 0x01;
        public const byte SetSpeedCommand = 0x02;

        /// <summary>
        /// The speed tables have one entry per 5 degrees, from 0 to 100 and above.
        /// </summary>
        private const int TemperatureStep = 5;

        private HardwareDetector.Computer _detector = null;
        private string[] _ports = new string[0];
        private NotificationXMLRecord _notification = new NotificationXMLRecord();
        private static int FanCheckCounter = 0;

        /// <summary>
        /// Finds the hubs attached and builds one GridPlus for each.
        /// </summary>
        public GridControl(HardwareDetector.Computer hd)
        {
            _detector = hd;
            var ports = new List<string>();
            string port;
            while ((port = MySerialPortProcess.ProductInListFinder(ConstStrings.Grid, ports.Count + 1)) != null)
                ports.Add(port);
            if (ports.Count > 0)
            {
                _ports = ports.ToArray();
                _detector.BuildGridPlus(_ports.Length);
            }
        }

        /// <summary>
        /// Registers the grid alerts and starts the loop, when a hub was found. settings gives the
        /// fan settings in force at each pass.
        /// </summary>
        public void Start(Func<List<GridXMLOverview>> settings)
        {
            if (_ports.Length == 0)
                return;
            try
            {
                AddGridNotification();
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        GetReadings();
                        SetSettingsToFanSpeed(settings());
                        WriteFanSpeedIfChanged();
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads every channel of every hub. A channel that gives no answer counts as not
        /// connected and reads zero.
        /// </summary>
        public void GetReadings()
        {
            GridPlus[] hubs = _detector._aComputer.GridFanHub;
            for (int which = 0; which < _ports.Length; which++)
            {
                for (int channel = 0; channel <= FanCount; channel++)
                {
                    byte[] answer = MySerialPortProcess.Read(_ports[which], new byte[] { ReadCommand, (byte)channel });
                    bool connected = answer != null && answer.Length >= 6;
                    hubs[which].IsChannelConnected[channel] = connected;
                    hubs[which].RPM[channel] = connected ? answer[0] * 256 + answer[1] : 0;
                    hubs[which].ChannelDCVoltage[channel] = connected ? (answer[2] * 256 + answer[3]) / 100.0 : 0;
                    hubs[which].DCAmpere[channel] = connected ? (answer[4] * 256 + answer[5]) / 1000.0 : 0;
                    hubs[which].Watt[channel] = Math.Round(hubs[which].ChannelDCVoltage[channel] * hubs[which].DCAmpere[channel], 2);
                }
            }
        }

        /// <summary>
        /// Sets the speed each fan asks for from the settings of its hub (same index). A fan
        /// whose setting gives no speed keeps the one it had.
        /// </summary>
        public void SetSettingsToFanSpeed(List<GridXMLOverview> gridSettingsList)
        {
            GridPlus[] hubs = _detector._aComputer.GridFanHub;
            for (int which = 0; which < _ports.Length && which < gridSettingsList.Count; which++)
            {
                for (int fan = 0; fan < FanCount; fan++)
                {
                    int percent = GetFanSpeedPercent(gridSettingsList[which], fan);
                    if (percent >= 0)
                        hubs[which].SetFanSpeedPercentOfChannel[fan + 1] = percent;
                }
            }
        }

        /// <summary>
        /// Speed in percent of one fan: in manual mode its own value, in silent and performance
        /// mode the table entry for the temperature it follows (ChannelSpeedChangeWith, else
        /// SpeedChangeWith: "GPU" for the GPUs, otherwise the CPUs). -1 when the setting gives
        /// none.
        /// </summary>
        public int GetFanSpeedPercent(GridXMLOverview settings, int fan)
        {
            if (settings == null || settings.ChannelModeIndex == null || settings.ChannelModeIndex.Length <= fan)
                return -1;
            int mode = settings.ChannelModeIndex[fan];
            if (mode == ConstStrings.V2GridManualMode)
            {
                if (settings.V2ManualRPMValue == null || settings.V2ManualRPMValue.Length <= fan)
                    return -1;
                return Math.Max(0, Math.Min(100, settings.V2ManualRPMValue[fan]));
            }
            string speedChangeWith = settings.ChannelSpeedChangeWith != null && settings.ChannelSpeedChangeWith.Length > fan
                ? settings.ChannelSpeedChangeWith[fan] : settings.SpeedChangeWith;
            double temperature = speedChangeWith == "GPU" ? GetGpuTemperature() : GetCpuTemperature();
            int level = temperature > 0 ? (int)(temperature / TemperatureStep) : 0;
            if (mode == ConstStrings.V2GirdSilentMode)
                return ConstStrings.GridSilentSpeedLevels[Math.Min(level, ConstStrings.GridSilentSpeedLevels.Length - 1)];
            if (mode == ConstStrings.V2GridPerformanceMode)
                return ConstStrings.GridPerformanceSpeedLevels[Math.Min(level, ConstStrings.GridPerformanceSpeedLevels.Length - 1)];
            return -1;
        }

        /// <summary>
        /// Average of the CPU temperatures; 0 with none.
        /// </summary>
        private double GetCpuTemperature()
        {
            var cpus = _detector._aComputer.CPUs;
            double sum = 0;
            if (cpus == null || cpus.Length == 0)
                return 0;
            foreach (var cpu in cpus)
                sum += cpu.Temperature;
            return sum / cpus.Length;
        }

        /// <summary>
        /// Average of the GPU temperatures, leaving out -1 and 0 as the cooler does; 0 with none.
        /// </summary>
        private double GetGpuTemperature()
        {
            var gpus = _detector._aComputer.GPUs;
            double sum = 0;
            int count = 0;
            if (gpus == null)
                return 0;
            foreach (var gpu in gpus)
            {
                if (gpu.Temperature != -1 && gpu.Temperature != 0)
                {
                    sum += gpu.Temperature;
                    count++;
                }
            }
            return count > 0 ? sum / count : 0;
        }

        /// <summary>
        /// Writes the speed of every fan whose requested speed differs from the one last written.
        /// </summary>
        public void WriteFanSpeedIfChanged()
        {
            GridPlus[] hubs = _detector._aComputer.GridFanHub;
            for (int which = 0; which < _ports.Length; which++)
            {
                for (int channel = 1; channel <= FanCount; channel++)
                {
                    int percent = hubs[which].SetFanSpeedPercentOfChannel[channel];
                    if (percent >= 0 && percent != hubs[which].PreviSetFanSpeedPercentOfChannel[channel])
                    {
                        MySerialPortProcess.Write(_ports[which], new byte[] { SetSpeedCommand, (byte)channel, (byte)percent });
                        hubs[which].PreviSetFanSpeedPercentOfChannel[channel] = percent;
                    }
                }
            }
        }

        public void SetGridNotifySetting(GridNotifySettingXMLStructure setting, int which)
        {
            GridPlus hub = _detector._aComputer.GridFanHub[which];
            hub.WattNotification = setting.WattNotify;
            hub.WattNotifyUpperLimit = setting.WattUpperLimit;
            hub.VoltageNotification = setting.VoltageNotify;
            hub.VoltageNotifyLowerLimit = setting.VoltageLowerLimit;
            hub.VoltageNotifyUpperLimit = setting.VoltageUpperLimit;
            hub.ChannelFanNotification[0] = setting.Fan1Notify;
            hub.ChannelFanNotification[1] = setting.Fan2Notify;
            hub.ChannelFanNotification[2] = setting.Fan3Notify;
            hub.ChannelFanNotification[3] = setting.Fan4Notify;
            hub.ChannelFanNotification[4] = setting.Fan5Notify;
            hub.ChannelFanNotification[5] = setting.Fan6Notify;
            hub.RpmNotifyLowerLimit[0] = setting.RpmLowerLimit1;
            hub.RpmNotifyLowerLimit[1] = setting.RpmLowerLimit2;
            hub.RpmNotifyLowerLimit[2] = setting.RpmLowerLimit3;
            hub.RpmNotifyLowerLimit[3] = setting.RpmLowerLimit4;
            hub.RpmNotifyLowerLimit[4] = setting.RpmLowerLimit5;
            hub.RpmNotifyLowerLimit[5] = setting.RpmLowerLimit6;
        }

        /// <summary>
        /// Registers the three grid checks with their default limits. The fan check starts over
        /// its warm-up, as the cooler's does.
        /// </summary>
        public void AddGridNotification()
        {
            FanCheckCounter = 0;
            _notification.SetAlertLimit(DataXMLRecord.AlertType.GridVoltageRange, new AlertLimit { UpperAlertValue = 12.5, LowerAlertValue = 5.5, IfPreviStatusInLimit = true });
            _notification.AddCofResposity(DataXMLRecord.AlertType.GridVoltageRange, VoltageCheck);
            _notification.SetAlertLimit(DataXMLRecord.AlertType.GridWatt, new AlertLimit { UpperAlertValue = 30, LowerAlertValue = 0, IfPreviStatusInLimit = true });
            _notification.AddCofResposity(DataXMLRecord.AlertType.GridWatt, WattCheck);
            _notification.SetAlertLimit(DataXMLRecord.AlertType.GridFanNotWork, new AlertLimit { UpperAlertValue = 100000, LowerAlertValue = 0, IfPreviStatusInLimit = true });
            _notification.AddCofResposity(DataXMLRecord.AlertType.GridFanNotWork, FanCheck);
        }

        /// <summary>
        /// Makes the per-item in-limit array on first use (or when the hub count changed), every
        /// entry in limit.
        /// </summary>
        private bool[] GetPreviStatusArray(AlertLimit limit, int length)
        {
            if (limit.IfPreviStatusInLimitArray == null || limit.IfPreviStatusInLimitArray.Length != length)
            {
                limit.IfPreviStatusInLimitArray = new bool[length];
                _notification.SetBoolArrayTrue(limit.IfPreviStatusInLimitArray);
            }
            return limit.IfPreviStatusInLimitArray;
        }

        /// <summary>
        /// Checks one value of one hub against the limit the stored one has just been set to.
        /// A hub channel that gave no reading is not checked.
        /// </summary>
        private void CheckItem(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem, bool[] inLimit, int index, bool notify, bool connected, string name, double value, double upper, double lower)
        {
            if (!connected)
                return;
            _notification.UpdateAlertLimit(_storeItem.Key, new AlertLimit { UpperAlertValue = upper, LowerAlertValue = lower, IfPreviStatusInLimit = true });
            if (notify)
            {
                _notification.Notifications(this, new AlertChangeArgs
                {
                    Type = _storeItem.Key,
                    Name = name,
                    Value = value,
                    Limit = new AlertLimit
                    {
                        UpperAlertValue = _storeItem.Value.UpperAlertValue,
                        LowerAlertValue = _storeItem.Value.LowerAlertValue,
                        IfPreviStatusInLimit = inLimit[index],
                    },
                });
            }
            inLimit[index] = value >= _storeItem.Value.LowerAlertValue && value <= _storeItem.Value.UpperAlertValue;
        }

        private void VoltageCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                GridPlus[] hubs = _detector._aComputer.GridFanHub;
                bool[] inLimit = GetPreviStatusArray(_storeItem.Value, hubs.Length);
                for (int i = 0; i < hubs.Length; i++)
                    CheckItem(_storeItem, inLimit, i, hubs[i].VoltageNotification, hubs[i].IsChannelConnected[0], ConstStrings.Grid, hubs[i].ChannelDCVoltage[0], hubs[i].VoltageNotifyUpperLimit, hubs[i].VoltageNotifyLowerLimit);
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        private void WattCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                GridPlus[] hubs = _detector._aComputer.GridFanHub;
                bool[] inLimit = GetPreviStatusArray(_storeItem.Value, hubs.Length);
                for (int i = 0; i < hubs.Length; i++)
                    CheckItem(_storeItem, inLimit, i, hubs[i].WattNotification, hubs[i].IsChannelConnected[0], ConstStrings.Grid, hubs[i].Watt[0], hubs[i].WattNotifyUpperLimit, 0);
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// As for the cooler's fan, the first four checks after registration raise nothing while
        /// the fans spin up.
        /// </summary>
        private void FanCheck(KeyValuePair<DataXMLRecord.AlertType, AlertLimit> _storeItem)
        {
            try
            {
                if (FanCheckCounter < 7) FanCheckCounter++;
                if (FanCheckCounter > 4)
                {
                    GridPlus[] hubs = _detector._aComputer.GridFanHub;
                    bool[] inLimit = GetPreviStatusArray(_storeItem.Value, hubs.Length * FanCount);
                    for (int i = 0; i < hubs.Length; i++)
                        for (int fan = 0; fan < FanCount; fan++)
                            CheckItem(_storeItem, inLimit, i * FanCount + fan, hubs[i].ChannelFanNotification[fan], hubs[i].IsChannelConnected[fan + 1], ConstStrings.Grid + " Fan " + (fan + 1), hubs[i].RPM[fan + 1], 100000, hubs[i].RpmNotifyLowerLimit[fan]);
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
    }
}
