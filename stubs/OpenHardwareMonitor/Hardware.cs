// Stand-in for the OpenHardwareMonitor library (not served): only the members that the project's
// HardwareDetector and HardwareData call. There is no hardware access: every device and reading
// comes from the plain text sensors file a tester edits (see SensorsFile.cs for its path, setting
// CAMV2_SENSORS_FILE, and general format). What the file lacks is absent: no such device, no such
// sensor, or a sensor whose Value is null.
//
// Computer.Open() reads the file and builds the devices; IHardware.Update() reads it again and
// refreshes that device's sensors, so an edit shows on the next refresh.
//
// How this stand-in reads the lines "hardware type | hardware name | sensor type | sensor name | value":
// - Hardware types: CPU, Mainboard, SuperIO, RAM, GpuNvidia, GpuAti, HDD. SuperIO devices are the
//   sub-hardware of the first Mainboard (top-level devices when there is none). The callers read
//   mainboard temperatures, fans and voltages from the SuperIO device.
// - Sensor types: Voltage, Clock, Temperature, Load, Fan, Control, Power, Data; the value is the
//   reading (empty or not a number: Value is null). A device's Sensors come grouped by sensor type
//   in that order, each group in file order (put "Clock | Bus Speed" before the core clocks).
// - Sensor type Info: a fact, not a sensor. A device with Info lines is an IHardwareInfo, whose
//   Values hold each Info line's sensor name and value: "Bios Version", "Driver Version",
//   "Memory Type", "SubVendorID" and "VendorID" as text; otherwise true/false as a bool, a number
//   as a double, anything else as text. An Info line with an empty value is not in Values.
// - HDD only, sensor types Drive and Smart: an HDD with such lines is an HDD.ISmartDataSupport.
//   "HDD | name | Drive | C:" lists a logical drive on the disk (its name in the sensor name field).
//   "HDD | name | Smart | 05 | Description=Reallocated Sectors Count; Value=100; Worst=100;
//   Thres=10; RawValue=000000000000; Physical=0; Firmware=..." gives one SMART attribute (its ID
//   in the sensor name field); a part left out is null.
// - Other hardware and sensor types (used by the CPUID SDK stand-in) are not shown here.
using System;
using System.Collections.Generic;
using SensorsFileStandIn;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        HDD
    }

    /// <summary>
    /// Kinds of sensor. The declaration order is the order in which a device lists its sensors.
    /// </summary>
    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Control,
        Power,
        Data
    }

    public interface ISensor
    {
        string Name { get; }

        SensorType SensorType { get; }

        /// <summary>
        /// The reading, or null when the sensors file gives none.
        /// </summary>
        float? Value { get; }
    }

    public interface IHardware
    {
        string Name { get; }

        HardwareType HardwareType { get; }

        ISensor[] Sensors { get; }

        IHardware[] SubHardware { get; }

        /// <summary>
        /// Reads the sensors file again and refreshes this device's sensors.
        /// </summary>
        void Update();
    }

    /// <summary>
    /// Descriptive facts about a device, from its Info lines.
    /// </summary>
    public interface IHardwareInfo
    {
        /// <summary>
        /// Fact name to value (a Dictionary&lt;string, object&gt;).
        /// </summary>
        IDictionary<string, object> Values { get; }
    }

    /// <summary>
    /// The machine's devices, as the sensors file lists them.
    /// </summary>
    public class Computer
    {
        private IHardware[] _hardware = new IHardware[0];

        public bool CPUEnabled { get; set; }

        public bool MainboardEnabled { get; set; }

        public bool RAMEnabled { get; set; }

        public bool GPUEnabled { get; set; }

        public bool HDDEnabled { get; set; }

        /// <summary>
        /// Kept for the callers; no hardware type of this stand-in depends on it.
        /// </summary>
        public bool FanControllerEnabled { get; set; }

        /// <summary>
        /// Top-level devices found by the last Open(); empty before it.
        /// </summary>
        public IHardware[] Hardware
        {
            get { return _hardware; }
        }

        /// <summary>
        /// Reads the sensors file and builds the devices of the enabled kinds. Each call reads the
        /// file again, so devices added to or removed from it show after the next call.
        /// </summary>
        public void Open()
        {
            List<SensorsFileEntry> entries = SensorsFile.Read();
            List<IHardware> topLevel = new List<IHardware>();
            List<IHardware> superIOs = new List<IHardware>();
            FileHardware mainboard = null;

            foreach (SensorsFileHardware device in SensorsFile.GroupByHardware(entries))
            {
                HardwareType type;
                if (!FileHardware.TryParseHardwareType(device.Type, out type) || !IsEnabled(type))
                    continue;

                FileHardware hardware = FileHardware.Create(type, device);
                if (type == HardwareType.SuperIO)
                {
                    superIOs.Add(hardware);
                    continue;
                }

                if (type == HardwareType.Mainboard && mainboard == null)
                    mainboard = hardware;
                topLevel.Add(hardware);
            }

            if (mainboard != null)
                mainboard.SetSubHardware(superIOs.ToArray());
            else
                topLevel.AddRange(superIOs);

            _hardware = topLevel.ToArray();
        }

        /// <summary>
        /// Drops the devices until the next Open().
        /// </summary>
        public void Close()
        {
            _hardware = new IHardware[0];
        }

        private bool IsEnabled(HardwareType type)
        {
            switch (type)
            {
                case HardwareType.CPU:
                    return CPUEnabled;
                case HardwareType.Mainboard:
                case HardwareType.SuperIO:
                    return MainboardEnabled;
                case HardwareType.RAM:
                    return RAMEnabled;
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAti:
                    return GPUEnabled;
                case HardwareType.HDD:
                    return HDDEnabled;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// A sensor line of the file.
    /// </summary>
    internal sealed class FileSensor : ISensor
    {
        internal FileSensor(string name, SensorType sensorType, float? value)
        {
            Name = name;
            SensorType = sensorType;
            Value = value;
        }

        public string Name { get; }

        public SensorType SensorType { get; }

        public float? Value { get; }
    }

    /// <summary>
    /// A device of the file. Which interfaces a device has besides IHardware depends on its lines
    /// when it is built (see the derived classes below), so that a device without facts or SMART
    /// lines does not claim to have them.
    /// </summary>
    internal class FileHardware : IHardware
    {
        private const string InfoSensorType = "Info";
        private const string DriveSensorType = "Drive";
        private const string SmartSensorType = "Smart";

        /// <summary>
        /// Info names the callers read as text; a number written there stays text.
        /// </summary>
        private static readonly HashSet<string> s_textInfoNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Bios Version", "Driver Version", "Memory Type", "SubVendorID", "VendorID"
        };

        private ISensor[] _sensors = new ISensor[0];
        private IHardware[] _subHardware = new IHardware[0];
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private HDD.LogicalDrive[] _drives = new HDD.LogicalDrive[0];
        private HDD.SmartAttribute[] _smartData = new HDD.SmartAttribute[0];

        protected FileHardware(HardwareType type, string name)
        {
            HardwareType = type;
            Name = name;
        }

        public string Name { get; }

        public HardwareType HardwareType { get; }

        public ISensor[] Sensors
        {
            get { return _sensors; }
        }

        public IHardware[] SubHardware
        {
            get { return _subHardware; }
        }

        /// <summary>
        /// IHardwareInfo.Values, for the derived classes that have that interface.
        /// </summary>
        public IDictionary<string, object> Values
        {
            get { return _values; }
        }

        public static bool TryParseHardwareType(string text, out HardwareType type)
        {
            foreach (HardwareType candidate in Enum.GetValues(typeof(HardwareType)))
            {
                if (string.Equals(candidate.ToString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    type = candidate;
                    return true;
                }
            }
            type = HardwareType.CPU;
            return false;
        }

        /// <summary>
        /// Builds the device with the interfaces its lines call for.
        /// </summary>
        public static FileHardware Create(HardwareType type, SensorsFileHardware device)
        {
            bool hasInfo = false;
            bool hasSmart = false;
            foreach (SensorsFileEntry entry in device.Sensors)
            {
                if (entry.HasSensorType(InfoSensorType))
                    hasInfo = true;
                else if (type == HardwareType.HDD && (entry.HasSensorType(DriveSensorType) || entry.HasSensorType(SmartSensorType)))
                    hasSmart = true;
            }

            FileHardware hardware;
            if (hasInfo && hasSmart)
                hardware = new InfoSmartHardware(type, device.Name);
            else if (hasInfo)
                hardware = new InfoHardware(type, device.Name);
            else if (hasSmart)
                hardware = new SmartHardware(type, device.Name);
            else
                hardware = new FileHardware(type, device.Name);

            hardware.Load(device);
            return hardware;
        }

        internal void SetSubHardware(IHardware[] subHardware)
        {
            _subHardware = subHardware;
        }

        public void Update()
        {
            SensorsFileHardware found = null;
            foreach (SensorsFileHardware device in SensorsFile.GroupByHardware(SensorsFile.Read()))
            {
                HardwareType type;
                if (TryParseHardwareType(device.Type, out type) && type == HardwareType
                    && string.Equals(device.Name, Name, StringComparison.OrdinalIgnoreCase))
                {
                    found = device;
                    break;
                }
            }

            // A device no longer in the file keeps existing until the next Open(), with nothing in it.
            Load(found ?? new SensorsFileHardware(HardwareType.ToString(), Name));
        }

        /// <summary>
        /// HDD.ISmartDataSupport.GetDrives, for the derived classes that have that interface.
        /// </summary>
        public HDD.LogicalDrive[] GetDrives()
        {
            return _drives;
        }

        /// <summary>
        /// HDD.ISmartDataSupport.GetSmartData, for the derived classes that have that interface.
        /// </summary>
        public HDD.SmartAttribute[] GetSmartData()
        {
            return _smartData;
        }

        private void Load(SensorsFileHardware device)
        {
            List<FileSensor>[] sensorsByType = new List<FileSensor>[Enum.GetValues(typeof(SensorType)).Length];
            Dictionary<string, object> values = new Dictionary<string, object>();
            List<HDD.LogicalDrive> drives = new List<HDD.LogicalDrive>();
            List<HDD.SmartAttribute> smartData = new List<HDD.SmartAttribute>();

            foreach (SensorsFileEntry entry in device.Sensors)
            {
                SensorType sensorType;
                if (TryParseSensorType(entry.SensorType, out sensorType))
                {
                    int group = (int)sensorType;
                    if (sensorsByType[group] == null)
                        sensorsByType[group] = new List<FileSensor>();
                    float? value = entry.Number.HasValue ? (float?)entry.Number.Value : null;
                    sensorsByType[group].Add(new FileSensor(entry.SensorName, sensorType, value));
                }
                else if (entry.HasSensorType(InfoSensorType))
                {
                    if (entry.Value.Length > 0)
                        values[entry.SensorName] = InfoValue(entry);
                }
                else if (HardwareType == HardwareType.HDD && entry.HasSensorType(DriveSensorType))
                {
                    drives.Add(new HDD.LogicalDrive(entry.SensorName));
                }
                else if (HardwareType == HardwareType.HDD && entry.HasSensorType(SmartSensorType))
                {
                    smartData.Add(HDD.SmartAttribute.Parse(entry.SensorName, entry.Value));
                }
            }

            List<ISensor> sensors = new List<ISensor>();
            foreach (List<FileSensor> group in sensorsByType)
            {
                if (group != null)
                    sensors.AddRange(group);
            }

            _sensors = sensors.ToArray();
            _values = values;
            _drives = drives.ToArray();
            _smartData = smartData.ToArray();
        }

        private static bool TryParseSensorType(string text, out SensorType type)
        {
            foreach (SensorType candidate in Enum.GetValues(typeof(SensorType)))
            {
                if (string.Equals(candidate.ToString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    type = candidate;
                    return true;
                }
            }
            type = SensorType.Voltage;
            return false;
        }

        private static object InfoValue(SensorsFileEntry entry)
        {
            if (s_textInfoNames.Contains(entry.SensorName))
                return entry.Value;

            bool flag;
            if (bool.TryParse(entry.Value, out flag))
                return flag;

            if (entry.Number.HasValue)
                return entry.Number.Value;

            return entry.Value;
        }
    }

    internal sealed class InfoHardware : FileHardware, IHardwareInfo
    {
        internal InfoHardware(HardwareType type, string name)
            : base(type, name)
        {
        }
    }

    internal sealed class SmartHardware : FileHardware, HDD.ISmartDataSupport
    {
        internal SmartHardware(HardwareType type, string name)
            : base(type, name)
        {
        }
    }

    internal sealed class InfoSmartHardware : FileHardware, IHardwareInfo, HDD.ISmartDataSupport
    {
        internal InfoSmartHardware(HardwareType type, string name)
            : base(type, name)
        {
        }
    }
}

namespace OpenHardwareMonitor.Hardware.HDD
{
    /// <summary>
    /// A disk whose sensors file lines give logical drives or SMART attributes.
    /// </summary>
    public interface ISmartDataSupport
    {
        /// <summary>
        /// The disk's logical drives, from its Drive lines.
        /// </summary>
        LogicalDrive[] GetDrives();

        /// <summary>
        /// The disk's SMART attributes, from its Smart lines.
        /// </summary>
        SmartAttribute[] GetSmartData();
    }

    /// <summary>
    /// A logical drive on a disk.
    /// </summary>
    public class LogicalDrive
    {
        internal LogicalDrive(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// One SMART attribute of a disk, every part as the sensors file writes it (null when left out).
    /// </summary>
    public class SmartAttribute
    {
        public string ID { get; private set; }

        public string Description { get; private set; }

        public string Value { get; private set; }

        public string Worst { get; private set; }

        public string Thres { get; private set; }

        public string RawValue { get; private set; }

        public string Physical { get; private set; }

        public string Firmware { get; private set; }

        /// <summary>
        /// Reads "Name=text; Name=text; ..." (names as the properties, ignoring case).
        /// </summary>
        internal static SmartAttribute Parse(string id, string parts)
        {
            SmartAttribute attribute = new SmartAttribute { ID = id };
            foreach (string part in parts.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals <= 0)
                    continue;

                string name = part.Substring(0, equals).Trim().ToLowerInvariant();
                string text = part.Substring(equals + 1).Trim();
                switch (name)
                {
                    case "description":
                        attribute.Description = text;
                        break;
                    case "value":
                        attribute.Value = text;
                        break;
                    case "worst":
                        attribute.Worst = text;
                        break;
                    case "thres":
                        attribute.Thres = text;
                        break;
                    case "rawvalue":
                        attribute.RawValue = text;
                        break;
                    case "physical":
                        attribute.Physical = text;
                        break;
                    case "firmware":
                        attribute.Firmware = text;
                        break;
                }
            }
            return attribute;
        }
    }
}
