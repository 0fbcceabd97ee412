using System;
using System.Collections.Generic;
using System.Linq;
using DataXMLRecord;
using CPU = CAMV2.Data.HardwareStructure.CPU;
using GPU = CAMV2.Data.HardwareStructure.GPU;
using HardDisk = CAMV2.Data.HardwareStructure.HDD;
using MyComputer = CAMV2.Data.HardwareStructure.MyComputer;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// Turns readings that leave their limits into entries at the top of NotificationRecords.xml.
    /// The limits, the registered checks and the switches are static, so the server's instance and
    /// each controller's own instance share them.
    /// </summary>
    public class NotificationXMLRecord
    {
        private const string _recordPath = "NotificationRecords.xml";
        private const string _recordPathDamaged = "NotificationRecords_damaged.xml";

        public static int ProductCountsChanged = 0;
        public static bool IfTestNotifications = false;
        public static bool TestClearNotificationResult = false;

        private static object _lock = new object();
        private static object _recordLock = new object();
        private static Dictionary<AlertType, AlertLimit> _alertLimits = new Dictionary<AlertType, AlertLimit>();
        private static Dictionary<AlertType, Action<KeyValuePair<AlertType, AlertLimit>>> _checks = new Dictionary<AlertType, Action<KeyValuePair<AlertType, AlertLimit>>>();
        /// <summary>
        /// The basic notifications switched on in the settings last given to SetAlertLimits.
        /// </summary>
        private static HashSet<AlertType> _basicOn = new HashSet<AlertType>();
        private static string _language;
        /// <summary>
        /// The live snapshot given to the last check, whose notification count and time each new
        /// entry bumps; null before the first check.
        /// </summary>
        private static MyComputer _computer;

        /// <summary>
        /// Takes the basic notifications' switches and limits from the settings. A limit already
        /// in force is changed in place, so a reading that stays out of its new limits is not
        /// reported again.
        /// </summary>
        public void SetAlertLimits(NotificationSettingXMLStructure settings)
        {
            lock (_lock)
            {
                _language = settings.Language;
                _basicOn.Clear();
                SetBasicLimit(AlertType.CpuTemperature, settings.CpuTemperatureNotification, double.MinValue, settings.CpuTemperatureUpperLimit, settings);
                SetBasicLimit(AlertType.CpuLoad, settings.CpuLoadNotification, double.MinValue, settings.CpuLoadUpperLimit, settings);
                SetBasicLimit(AlertType.CpuFan, settings.CpuFanNotification, settings.CpuFanLowerLimit, double.MaxValue, settings);
                SetBasicLimit(AlertType.GpuTemperature, settings.GpuTemperatureNotification, double.MinValue, settings.GpuTemperatureUpperLimit, settings);
                SetBasicLimit(AlertType.GpuLoad, settings.GpuLoadNotification, double.MinValue, settings.GpuLoadUpperLimit, settings);
                SetBasicLimit(AlertType.GpuFan, settings.GpuFanNotification, settings.GpuFanLowerLimit, double.MaxValue, settings);
                SetBasicLimit(AlertType.MainboardTemperature, settings.MainBoardTempNotification, double.MinValue, settings.MainBoardTemperatureUpperLimit, settings);
                SetBasicLimit(AlertType.MainboardVBat, settings.MainBoardVBatNotification, settings.MainBoardVBatLowerLimit, double.MaxValue, settings);
                SetBasicLimit(AlertType.RamLoad, settings.RamLoadNotification, double.MinValue, settings.RamLoadUpperLimit, settings);
                SetBasicLimit(AlertType.HddTemperature, settings.HddTemperatureNotification, double.MinValue, settings.HddTemperatureUpperLimit, settings);
                SetBasicLimit(AlertType.HddLoad, settings.HddLoadNotification, double.MinValue, settings.HddLoadUpperLimit, settings);
                SetBasicLimit(AlertType.AppUseLoad, settings.AppLoadNotification, double.MinValue, settings.AppLoadUpperLimit, settings);
            }
        }

        private void SetBasicLimit(AlertType type, bool on, double lower, double upper, NotificationSettingXMLStructure settings)
        {
            UpdateAlertLimit(type, new AlertLimit { LowerAlertValue = lower, UpperAlertValue = upper, IfPreviStatusInLimit = true });
            if (on && !settings.IsNotifyDisable)
                _basicOn.Add(type);
        }

        /// <summary>
        /// Puts a new limit in force for the type, with a fresh in-limit state.
        /// </summary>
        public void SetAlertLimit(AlertType type, AlertLimit limit)
        {
            lock (_lock)
            {
                _alertLimits[type] = limit;
            }
        }

        /// <summary>
        /// Changes the values of the limit in force in place, so whoever holds it sees the new
        /// values and its in-limit state is kept.
        /// </summary>
        public void UpdateAlertLimit(AlertType type, AlertLimit limit)
        {
            lock (_lock)
            {
                AlertLimit stored;
                if (_alertLimits.TryGetValue(type, out stored))
                {
                    stored.UpperAlertValue = limit.UpperAlertValue;
                    stored.LowerAlertValue = limit.LowerAlertValue;
                }
                else
                    _alertLimits[type] = limit;
            }
        }

        public void SetBoolArrayTrue(bool[] array)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = true;
        }

        /// <summary>
        /// Registers the check run for the type on every pass, given the type and its limit in
        /// force; a type has one check, the last registered.
        /// </summary>
        public void AddCofResposity(AlertType type, Action<KeyValuePair<AlertType, AlertLimit>> check)
        {
            lock (_lock)
            {
                _checks[type] = check;
            }
        }

        /// <summary>
        /// One pass: each basic notification switched on compares the snapshot's readings with its
        /// limit, then the registered checks run.
        /// </summary>
        public void CheckNotifications(MyComputer computer)
        {
            List<KeyValuePair<AlertType, AlertLimit>> basic;
            List<KeyValuePair<Action<KeyValuePair<AlertType, AlertLimit>>, KeyValuePair<AlertType, AlertLimit>>> checks;
            lock (_lock)
            {
                _computer = computer;
                basic = _alertLimits.Where(a => _basicOn.Contains(a.Key)).ToList();
                checks = _checks.Select(a => new KeyValuePair<Action<KeyValuePair<AlertType, AlertLimit>>, KeyValuePair<AlertType, AlertLimit>>(
                    a.Value, new KeyValuePair<AlertType, AlertLimit>(a.Key, _alertLimits[a.Key]))).ToList();
            }
            foreach (var item in basic)
                CheckReadings(item.Key, item.Value, Readings(item.Key, computer));
            foreach (var check in checks)
                check.Key(check.Value);
        }

        /// <summary>
        /// Keeps one in-limit state a reading; when the number of readings changes, every reading
        /// starts again as in limit.
        /// </summary>
        private void CheckReadings(AlertType type, AlertLimit limit, List<KeyValuePair<string, double>> readings)
        {
            if (limit.IfPreviStatusInLimitArray == null || limit.IfPreviStatusInLimitArray.Length != readings.Count)
            {
                limit.IfPreviStatusInLimitArray = new bool[readings.Count];
                SetBoolArrayTrue(limit.IfPreviStatusInLimitArray);
            }
            for (int i = 0; i < readings.Count; i++)
            {
                var args = new AlertChangeArgs
                {
                    Type = type,
                    Name = readings[i].Key,
                    Value = readings[i].Value,
                    Limit = new AlertLimit
                    {
                        UpperAlertValue = limit.UpperAlertValue,
                        LowerAlertValue = limit.LowerAlertValue,
                        IfPreviStatusInLimit = limit.IfPreviStatusInLimitArray[i],
                    },
                };
                Notifications(this, args);
                limit.IfPreviStatusInLimitArray[i] = args.Limit.IfPreviStatusInLimit;
            }
        }

        /// <summary>
        /// The snapshot's readings for a basic notification, named for the alert. A reading below
        /// zero is one the detector did not get, and is left out.
        /// </summary>
        private static List<KeyValuePair<string, double>> Readings(AlertType type, MyComputer computer)
        {
            var values = new List<KeyValuePair<string, double>>();
            var cpus = (computer.CPUs ?? new CPU[0]).Where(a => a != null);
            var gpus = (computer.GPUs ?? new GPU[0]).Where(a => a != null);
            var hdds = (computer.HDDs ?? new HardDisk[0]).Where(a => a != null);
            switch (type)
            {
                case AlertType.CpuTemperature:
                    foreach (var cpu in cpus.GroupBy(a => a.Name))
                        values.Add(Reading(cpu.Key, cpu.Max(a => a.Temperature)));
                    break;
                case AlertType.CpuLoad:
                    foreach (var cpu in cpus.GroupBy(a => a.Name))
                        values.Add(Reading(cpu.Key, cpu.Select(a => a.Load).Where(a => a >= 0).DefaultIfEmpty(-1).Average()));
                    break;
                case AlertType.CpuFan:
                    foreach (var cpu in cpus.Take(1).Where(a => a.Fans != null))
                        values.AddRange(cpu.Fans.Where(a => a != null).Select(a => Reading(cpu.Name, a.Speed)));
                    break;
                case AlertType.GpuTemperature:
                    values.AddRange(gpus.Select(a => Reading(a.Name, a.Temperature)));
                    break;
                case AlertType.GpuLoad:
                    values.AddRange(gpus.Select(a => Reading(a.Name, a.CoreLoad)));
                    break;
                case AlertType.GpuFan:
                    foreach (var gpu in gpus.Where(a => a.GpuFan != null))
                        values.AddRange(gpu.GpuFan.Where(a => a != null).Select(a => Reading(gpu.Name, a.Speed)));
                    break;
                case AlertType.MainboardTemperature:
                    if (computer.MainBoard != null && computer.MainBoard.Temperature != null)
                        values.AddRange(computer.MainBoard.Temperature.Select(a => Reading(computer.MainBoard.Name, a)));
                    break;
                case AlertType.MainboardVBat:
                    if (computer.MainBoard != null)
                        values.Add(Reading(computer.MainBoard.Name, computer.MainBoard.VBat));
                    break;
                case AlertType.RamLoad:
                    if (computer.RAM != null)
                        values.Add(Reading("RAM", computer.RAM.Load));
                    break;
                case AlertType.HddTemperature:
                    values.AddRange(hdds.Select(a => Reading(a.Name, a.Temperature)));
                    break;
                case AlertType.HddLoad:
                    values.AddRange(hdds.Select(a => Reading(a.Name, a.UsedSpace)));
                    break;
                case AlertType.AppUseLoad:
                    var top = cpus.Take(1).Where(a => a.CPUtop5 != null).SelectMany(a => a.CPUtop5).Where(a => a != null).OrderByDescending(a => a.Value).FirstOrDefault();
                    if (top != null)
                        values.Add(Reading(top.Name, top.Value));
                    break;
            }
            return values.Where(a => a.Value >= 0).ToList();
        }

        private static KeyValuePair<string, double> Reading(string name, double value)
        {
            return new KeyValuePair<string, double>(name, value);
        }

        /// <summary>
        /// Records an alert when the value is out of [LowerAlertValue, UpperAlertValue] while the
        /// previous state was in limit, then leaves the new in-limit state in e.Limit. A value below
        /// zero is a reading not got: it raises nothing and leaves e.Limit as it is.
        /// </summary>
        public void Notifications(object sender, AlertChangeArgs e)
        {
            if (e.Value < 0)
                return;
            bool inLimit = e.Value >= e.Limit.LowerAlertValue && e.Value <= e.Limit.UpperAlertValue;
            if (!inLimit && e.Limit.IfPreviStatusInLimit)
            {
                try
                {
                    var record = NewRecord(e.Type);
                    record.Name = e.Name;
                    record.Value = e.Value;
                    record.LimitValue = e.Value > e.Limit.UpperAlertValue ? e.Limit.UpperAlertValue : e.Limit.LowerAlertValue;
                    lock (_recordLock)
                    {
                        var records = new List<NotificationXMLStructure>();
                        XMLProcessHelper.LoadXMLRecord(ref records, _recordPath, _recordPathDamaged);
                        records.Insert(0, record);
                        XMLProcessHelper.SaveXMLRecord(records, _recordPath);
                    }
                    Bump(record);
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }
            e.Limit.IfPreviStatusInLimit = inLimit;
        }

        /// <summary>
        /// Puts the record of a clearing at the top of the list and saves the list as
        /// NotificationRecords.xml.
        /// </summary>
        public void AddRecordOfClearAllNotifications(ref List<NotificationXMLStructure> records)
        {
            var record = NewRecord(AlertType.ClearNotifications);
            records.Insert(0, record);
            lock (_recordLock)
            {
                XMLProcessHelper.SaveXMLRecord(records, _recordPath);
            }
            Bump(record);
        }

        private static NotificationXMLStructure NewRecord(AlertType type)
        {
            return new NotificationXMLStructure { Type = type, Language = _language, Time = DateTime.Now };
        }

        private static void Bump(NotificationXMLStructure record)
        {
            MyComputer computer = _computer;
            if (computer != null)
            {
                computer.NewNotificationCounts++;
                computer.NotificationUpdateTime = record.Time.ToString("yyyy.MM.dd-HH:mm:ss");
            }
        }
    }
}
