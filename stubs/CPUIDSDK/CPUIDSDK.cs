// Stand-in for the CPUID system information SDK (not served): only the members that the project's
// HardwareDetector and ComputerDataHub call. There is no hardware access: every fact and reading
// comes from the plain text sensors file a tester edits (see ../OpenHardwareMonitor/SensorsFile.cs,
// compiled into this library too, for its path, setting CAMV2_SENSORS_FILE, and general format).
//
// The file is read when the SDK is created and again by RefreshInformation, UpdateSensor and
// UpdateSensorTemperature; the other members answer from the last read. What the file lacks is
// absent: -1 from the number members (IS_I_DEFINED is false for the int ones), null from the text
// members, no entry in the lists and dictionaries.
//
// Devices, from "hardware type | hardware name | ..." (processor i is the i-th CPU in file order,
// module i the i-th SPD, GPUs are the GpuNvidia and GpuAti devices in file order). The mainboard is
// every Mainboard and SuperIO line together.
//
// What each member reads ("sensor type | sensor name"; names and types ignore case):
//   CPU       Clock | CPU Core #n           GetProcessorCoreClockFrequency(i, n-1), MHz
//             Multiplier | CPU Core #n      GetProcessorCoreClockMultiplier(i, n-1)
//             Clock | Bus Speed             GetBusFrequency (processor 0), MHz
//             Voltage | VID                 GetProcessorVoltageID(i), V
//             Temperature | (any)           GetCPUTemperature, every one in file order
//             Info | Code Name              GetProcessorCodeName(i)
//             Info | Package                GetProcessorPackage(i)
//             Info | TDP                    GetProcessorTDP(i), W
//             Info | Manufacturing Process  GetProcessorManufacturingProcess(i), um (0.014 = 14 nm)
//             Info | Stock Clock            GetProcessorStockClockFrequency(i), MHz
//   Mainboard Temperature | (any)           GetMainboardTempData, every one in file order
//   /SuperIO  Fan | (any)                   GetMainboardFanData()["MB"][sensor name], RPM
//             Voltage | (any)               UpdateSensor()["MB"][sensor name], V
//             Voltage | +3.3V               GetMainboardV3V ("3.3V" also matches)
//             Info | Northbridge, Info | Southbridge, Info | BIOS Vendor, Info | BIOS Version,
//             Info | BIOS Date              GetNorthBridgeModel ... GetBIOSDate (text)
//   RAM       Info | Memory Type            GetMemoryType: 1 SPM, 2 RDRAM, 3 EDO, 4 FPM, 5 SDRAM,
//                                           6 DDR, 7 DDR2, 8 FB-DDR2, 9 DDR3, 10 DDR4 (number or name)
//             Info | Memory Size            GetMemorySize, MB (whole number)
//             Info | CAS Latency, Info | RAS to CAS Delay, Info | RAS Precharge, Info | tRAS
//                                           GetMemoryCASLatency ... GetMemoryTRAS, clocks
//             Clock | Memory                GetMemoryClockFrequency, MHz
//   SPD       Info | Manufacturer           GetSPDModulesManufacturer()[module] (text)
//             Voltage | VDD                 GetSPDModulesVDD(module), V
//   GpuNvidia Temperature | (first one)     GetGPUData, for the GPU of the requested name
//   /GpuAti
//   any       Temperature | (any)           UpdateSensorTemperature()["<kind>,<hardware name>"][sensor
//                                           name], kind CPU, MB, RAM, GPU, HDD or SPD
// Each reading in a list or dictionary is a one-element array { value }.
//
// GetInterestDevice numbers the devices that the index-taking members read: key 1 processors,
// key 2 the mainboard, key 3 GPUs, each with the 0-based positions of the devices of that kind
// present at the call. Those members read only the devices the index lists (all when it is null).
//
// GenerateDump writes every entry of the last read, one device per line followed by its sensor
// types and, under each, "sensor name<TAB>value" lines (so "Northbridge<TAB>model" is one line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SensorsFileStandIn;

/// <summary>
/// System information facts and readings, from the sensors file.
/// </summary>
public class CPUIDSDK
{
    private const int UndefinedInt = -1;
    private const float UndefinedFloat = -1f;
    private const double UndefinedDouble = -1;

    private const uint ProcessorDevices = 1;
    private const uint MainboardDevices = 2;
    private const uint DisplayAdapterDevices = 3;

    private const string InfoSensorType = "Info";

    private static readonly string[] s_memoryTypeNames =
    {
        "", "SPM", "RDRAM", "EDO", "FPM", "SDRAM", "DDR", "DDR2", "FB-DDR2", "DDR3", "DDR4"
    };

    private volatile List<SensorsFileHardware> _devices;

    public CPUIDSDK()
    {
        Reload();
    }

    /// <summary>
    /// Reads the sensors file again.
    /// </summary>
    public void RefreshInformation()
    {
        Reload();
    }

    /// <summary>
    /// Kind of device (1 processors, 2 mainboard, 3 GPUs) to the positions of the devices of that
    /// kind now in the file.
    /// </summary>
    public Dictionary<uint, List<int>> GetInterestDevice()
    {
        List<SensorsFileHardware> devices = _devices;
        return new Dictionary<uint, List<int>>
        {
            { ProcessorDevices, Positions(Processors(devices).Count) },
            { MainboardDevices, Positions(MainboardParts(devices).Count > 0 ? 1 : 0) },
            { DisplayAdapterDevices, Positions(Gpus(devices).Count) }
        };
    }

    /// <summary>
    /// Reads the sensors file again and gives the mainboard voltages: "MB" to sensor name to { V }.
    /// </summary>
    public Dictionary<string, Dictionary<string, double[]>> UpdateSensor()
    {
        Reload();
        return new Dictionary<string, Dictionary<string, double[]>>
        {
            { "MB", Readings(MainboardParts(_devices), "Voltage") }
        };
    }

    /// <summary>
    /// Reads the sensors file again and gives every device's temperatures: "kind,hardware name"
    /// to sensor name to { °C }. Devices without a temperature reading are left out.
    /// </summary>
    public Dictionary<string, Dictionary<string, double[]>> UpdateSensorTemperature()
    {
        Reload();
        Dictionary<string, Dictionary<string, double[]>> temperatures = new Dictionary<string, Dictionary<string, double[]>>();
        foreach (SensorsFileHardware device in _devices)
        {
            string kind = DeviceKind(device);
            if (kind == null)
                continue;

            Dictionary<string, double[]> readings = Readings(new List<SensorsFileHardware> { device }, "Temperature");
            if (readings.Count > 0)
                temperatures[kind + "," + device.Name] = readings;
        }
        return temperatures;
    }

    /// <summary>
    /// The mainboard fans: "MB" to sensor name to { RPM }.
    /// </summary>
    public Dictionary<string, Dictionary<string, double[]>> GetMainboardFanData()
    {
        return new Dictionary<string, Dictionary<string, double[]>>
        {
            { "MB", Readings(MainboardParts(_devices), "Fan") }
        };
    }

    /// <summary>
    /// The mainboard temperatures, each { °C }, when the index lists the mainboard.
    /// </summary>
    public List<double[]> GetMainboardTempData(Dictionary<uint, List<int>> interestDevices)
    {
        List<double[]> temperatures = new List<double[]>();
        if (!IsListed(interestDevices, MainboardDevices, 0))
            return temperatures;

        foreach (double[] reading in Readings(MainboardParts(_devices), "Temperature").Values)
            temperatures.Add(reading);
        return temperatures;
    }

    /// <summary>
    /// The mainboard's +3.3 V rail, when the index lists the mainboard; -1 when absent.
    /// </summary>
    public double GetMainboardV3V(Dictionary<uint, List<int>> interestDevices)
    {
        if (!IsListed(interestDevices, MainboardDevices, 0))
            return UndefinedDouble;

        foreach (SensorsFileHardware part in MainboardParts(_devices))
        {
            foreach (SensorsFileEntry entry in part.Sensors)
            {
                if (entry.HasSensorType("Voltage") && entry.Number.HasValue
                    && string.Equals(entry.SensorName.TrimStart('+'), "3.3V", StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Number.Value;
                }
            }
        }
        return UndefinedDouble;
    }

    /// <summary>
    /// The temperatures of the processors the index lists, each { °C }, in file order.
    /// <paramref name="sensorName"/> is set to the first one's sensor name (left as it is when
    /// there is none).
    /// </summary>
    public List<double[]> GetCPUTemperature(Dictionary<uint, List<int>> interestDevices, ref string sensorName)
    {
        List<double[]> temperatures = new List<double[]>();
        List<SensorsFileHardware> processors = Processors(_devices);
        for (int i = 0; i < processors.Count; i++)
        {
            if (!IsListed(interestDevices, ProcessorDevices, i))
                continue;

            foreach (SensorsFileEntry entry in processors[i].Sensors)
            {
                if (entry.HasSensorType("Temperature") && entry.Number.HasValue)
                {
                    if (temperatures.Count == 0)
                        sensorName = entry.SensorName;
                    temperatures.Add(new[] { entry.Number.Value });
                }
            }
        }
        return temperatures;
    }

    /// <summary>
    /// One entry per requested GPU name, in the same order: { °C } from the first temperature of
    /// the listed GPU of that name, or an empty array when there is none.
    /// </summary>
    public List<double[]> GetGPUData(Dictionary<uint, List<int>> interestDevices, List<string> gpuNames)
    {
        List<double[]> temperatures = new List<double[]>();
        if (gpuNames == null)
            return temperatures;

        List<SensorsFileHardware> gpus = Gpus(_devices);
        foreach (string gpuName in gpuNames)
        {
            double[] reading = new double[0];
            for (int i = 0; i < gpus.Count; i++)
            {
                if (!IsListed(interestDevices, DisplayAdapterDevices, i)
                    || !string.Equals(gpus[i].Name, gpuName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                SensorsFileEntry temperature = FirstReading(gpus[i], "Temperature");
                if (temperature != null)
                    reading = new[] { temperature.Number.Value };
                break;
            }
            temperatures.Add(reading);
        }
        return temperatures;
    }

    /// <summary>
    /// Clock of core <paramref name="coreIndex"/> (0-based) of processor <paramref name="processorIndex"/>
    /// in MHz; -1 when absent.
    /// </summary>
    public double GetProcessorCoreClockFrequency(int processorIndex, int coreIndex)
    {
        double? clock = ProcessorNumber(processorIndex, "Clock", CoreName(coreIndex));
        return clock ?? UndefinedDouble;
    }

    /// <summary>
    /// Clock multiplier of a core; -1 when absent.
    /// </summary>
    public double GetProcessorCoreClockMultiplier(int processorIndex, int coreIndex)
    {
        double? multiplier = ProcessorNumber(processorIndex, "Multiplier", CoreName(coreIndex));
        return multiplier ?? UndefinedDouble;
    }

    public string GetProcessorCodeName(int processorIndex)
    {
        return ProcessorText(processorIndex, "Code Name");
    }

    /// <summary>
    /// Thermal design power in W; -1 when absent.
    /// </summary>
    public float GetProcessorTDP(int processorIndex)
    {
        return ToFloat(ProcessorNumber(processorIndex, InfoSensorType, "TDP"));
    }

    public string GetProcessorPackage(int processorIndex)
    {
        return ProcessorText(processorIndex, "Package");
    }

    /// <summary>
    /// Manufacturing process in µm; -1 when absent.
    /// </summary>
    public float GetProcessorManufacturingProcess(int processorIndex)
    {
        return ToFloat(ProcessorNumber(processorIndex, InfoSensorType, "Manufacturing Process"));
    }

    /// <summary>
    /// Core voltage ID in V; -1 when absent.
    /// </summary>
    public float GetProcessorVoltageID(int processorIndex)
    {
        return ToFloat(ProcessorNumber(processorIndex, "Voltage", "VID"));
    }

    /// <summary>
    /// Stock (base) clock in MHz; -1 when absent.
    /// </summary>
    public float GetProcessorStockClockFrequency(int processorIndex)
    {
        return ToFloat(ProcessorNumber(processorIndex, InfoSensorType, "Stock Clock"));
    }

    /// <summary>
    /// Bus clock of processor 0 in MHz; -1 when absent.
    /// </summary>
    public float GetBusFrequency()
    {
        return ToFloat(ProcessorNumber(0, "Clock", "Bus Speed"));
    }

    public string GetNorthBridgeModel()
    {
        return MainboardText("Northbridge");
    }

    public string GetSouthBridgeModel()
    {
        return MainboardText("Southbridge");
    }

    public string GetBIOSVendor()
    {
        return MainboardText("BIOS Vendor");
    }

    public string GetBIOSVersion()
    {
        return MainboardText("BIOS Version");
    }

    public string GetBIOSDate()
    {
        return MainboardText("BIOS Date");
    }

    /// <summary>
    /// Memory type code (1 SPM ... 10 DDR4); -1 when absent or not one of those.
    /// </summary>
    public int GetMemoryType()
    {
        SensorsFileEntry entry = Find(Memory(_devices), InfoSensorType, "Memory Type");
        if (entry == null)
            return UndefinedInt;

        if (entry.Number.HasValue)
        {
            int code = (int)Math.Round(entry.Number.Value);
            return code >= 1 && code < s_memoryTypeNames.Length ? code : UndefinedInt;
        }

        for (int code = 1; code < s_memoryTypeNames.Length; code++)
        {
            if (string.Equals(entry.Value, s_memoryTypeNames[code], StringComparison.OrdinalIgnoreCase))
                return code;
        }
        return UndefinedInt;
    }

    /// <summary>
    /// Installed memory in MB; check with IS_I_DEFINED.
    /// </summary>
    public int GetMemorySize()
    {
        SensorsFileEntry entry = Find(Memory(_devices), InfoSensorType, "Memory Size");
        if (entry == null || !entry.Number.HasValue || Math.Abs(entry.Number.Value) > int.MaxValue)
            return UndefinedInt;
        return (int)Math.Round(entry.Number.Value);
    }

    /// <summary>
    /// Whether an int from this SDK is a value rather than the "not available" mark.
    /// </summary>
    public bool IS_I_DEFINED(int value)
    {
        return value != UndefinedInt;
    }

    public float GetMemoryCASLatency()
    {
        return MemoryNumber(InfoSensorType, "CAS Latency");
    }

    public float GetMemoryRAStoCASDelay()
    {
        return MemoryNumber(InfoSensorType, "RAS to CAS Delay");
    }

    public float GetMemoryRASPrecharge()
    {
        return MemoryNumber(InfoSensorType, "RAS Precharge");
    }

    public float GetMemoryTRAS()
    {
        return MemoryNumber(InfoSensorType, "tRAS");
    }

    /// <summary>
    /// Memory clock in MHz; -1 when absent.
    /// </summary>
    public float GetMemoryClockFrequency()
    {
        return MemoryNumber("Clock", "Memory");
    }

    /// <summary>
    /// Manufacturer of each memory module (SPD device) in file order, null where the file gives
    /// none; empty when there are no modules.
    /// </summary>
    public string[] GetSPDModulesManufacturer()
    {
        List<SensorsFileHardware> modules = Modules(_devices);
        string[] manufacturers = new string[modules.Count];
        for (int i = 0; i < modules.Count; i++)
            manufacturers[i] = Text(modules[i].Find(InfoSensorType, "Manufacturer"));
        return manufacturers;
    }

    /// <summary>
    /// Supply voltage of memory module <paramref name="moduleIndex"/> in V; -1 when absent.
    /// </summary>
    public float GetSPDModulesVDD(int moduleIndex)
    {
        List<SensorsFileHardware> modules = Modules(_devices);
        if (moduleIndex < 0 || moduleIndex >= modules.Count)
            return UndefinedFloat;

        SensorsFileEntry entry = modules[moduleIndex].Find("Voltage", "VDD");
        return ToFloat(entry == null ? null : entry.Number);
    }

    /// <summary>
    /// Writes every entry of the last read of the sensors file to <paramref name="fileName"/>.
    /// </summary>
    public void GenerateDump(string fileName)
    {
        List<SensorsFileHardware> devices = _devices;
        StringBuilder dump = new StringBuilder();
        dump.Append("CPUID SDK stand-in dump\r\n");
        dump.Append("Sensors file\t").Append(SensorsFile.FilePath).Append("\r\n");
        dump.Append("Written\t").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");

        foreach (SensorsFileHardware device in devices)
        {
            dump.Append("\r\n").Append(device.Type).Append('\t').Append(device.Name).Append("\r\n");

            List<string> sensorTypes = new List<string>();
            foreach (SensorsFileEntry entry in device.Sensors)
            {
                if (!sensorTypes.Exists(type => entry.HasSensorType(type)))
                    sensorTypes.Add(entry.SensorType);
            }

            foreach (string sensorType in sensorTypes)
            {
                dump.Append('\t').Append(sensorType).Append("\r\n");
                foreach (SensorsFileEntry entry in device.Sensors)
                {
                    if (entry.HasSensorType(sensorType))
                        dump.Append("\t\t").Append(entry.SensorName).Append('\t').Append(entry.Value).Append("\r\n");
                }
            }
        }

        File.WriteAllText(fileName, dump.ToString(), new UTF8Encoding(false));
    }

    private void Reload()
    {
        _devices = SensorsFile.GroupByHardware(SensorsFile.Read());
    }

    private static List<int> Positions(int count)
    {
        List<int> positions = new List<int>();
        for (int i = 0; i < count; i++)
            positions.Add(i);
        return positions;
    }

    private static bool IsListed(Dictionary<uint, List<int>> interestDevices, uint kind, int position)
    {
        if (interestDevices == null)
            return true;

        List<int> positions;
        return interestDevices.TryGetValue(kind, out positions) && positions != null && positions.Contains(position);
    }

    private static List<SensorsFileHardware> OfType(List<SensorsFileHardware> devices, params string[] types)
    {
        return devices.FindAll(device => device.HasType(types));
    }

    private static List<SensorsFileHardware> Processors(List<SensorsFileHardware> devices)
    {
        return OfType(devices, "CPU");
    }

    /// <summary>
    /// The Mainboard devices, then the SuperIO devices: the parts of the one mainboard.
    /// </summary>
    private static List<SensorsFileHardware> MainboardParts(List<SensorsFileHardware> devices)
    {
        List<SensorsFileHardware> parts = OfType(devices, "Mainboard");
        parts.AddRange(OfType(devices, "SuperIO"));
        return parts;
    }

    private static List<SensorsFileHardware> Memory(List<SensorsFileHardware> devices)
    {
        return OfType(devices, "RAM");
    }

    private static List<SensorsFileHardware> Modules(List<SensorsFileHardware> devices)
    {
        return OfType(devices, "SPD");
    }

    private static List<SensorsFileHardware> Gpus(List<SensorsFileHardware> devices)
    {
        return OfType(devices, "GpuNvidia", "GpuAti");
    }

    /// <summary>
    /// Short kind name used in UpdateSensorTemperature keys; null for a type this SDK does not know.
    /// </summary>
    private static string DeviceKind(SensorsFileHardware device)
    {
        if (device.HasType("CPU"))
            return "CPU";
        if (device.HasType("Mainboard", "SuperIO"))
            return "MB";
        if (device.HasType("RAM"))
            return "RAM";
        if (device.HasType("GpuNvidia", "GpuAti"))
            return "GPU";
        if (device.HasType("HDD"))
            return "HDD";
        if (device.HasType("SPD"))
            return "SPD";
        return null;
    }

    private static string CoreName(int coreIndex)
    {
        return "CPU Core #" + (coreIndex + 1);
    }

    /// <summary>
    /// Sensor name to { value } for the readings of one sensor type, in file order; a sensor
    /// without a reading is left out.
    /// </summary>
    private static Dictionary<string, double[]> Readings(List<SensorsFileHardware> devices, string sensorType)
    {
        Dictionary<string, double[]> readings = new Dictionary<string, double[]>();
        foreach (SensorsFileHardware device in devices)
        {
            foreach (SensorsFileEntry entry in device.Sensors)
            {
                if (entry.HasSensorType(sensorType) && entry.Number.HasValue && !readings.ContainsKey(entry.SensorName))
                    readings.Add(entry.SensorName, new[] { entry.Number.Value });
            }
        }
        return readings;
    }

    private static SensorsFileEntry FirstReading(SensorsFileHardware device, string sensorType)
    {
        foreach (SensorsFileEntry entry in device.Sensors)
        {
            if (entry.HasSensorType(sensorType) && entry.Number.HasValue)
                return entry;
        }
        return null;
    }

    /// <summary>
    /// The first line with this sensor type and name among the devices, or null.
    /// </summary>
    private static SensorsFileEntry Find(List<SensorsFileHardware> devices, string sensorType, string sensorName)
    {
        foreach (SensorsFileHardware device in devices)
        {
            SensorsFileEntry entry = device.Find(sensorType, sensorName);
            if (entry != null)
                return entry;
        }
        return null;
    }

    private double? ProcessorNumber(int processorIndex, string sensorType, string sensorName)
    {
        List<SensorsFileHardware> processors = Processors(_devices);
        if (processorIndex < 0 || processorIndex >= processors.Count)
            return null;

        SensorsFileEntry entry = processors[processorIndex].Find(sensorType, sensorName);
        return entry == null ? null : entry.Number;
    }

    private string ProcessorText(int processorIndex, string infoName)
    {
        List<SensorsFileHardware> processors = Processors(_devices);
        if (processorIndex < 0 || processorIndex >= processors.Count)
            return null;

        return Text(processors[processorIndex].Find(InfoSensorType, infoName));
    }

    private string MainboardText(string infoName)
    {
        return Text(Find(MainboardParts(_devices), InfoSensorType, infoName));
    }

    private float MemoryNumber(string sensorType, string sensorName)
    {
        SensorsFileEntry entry = Find(Memory(_devices), sensorType, sensorName);
        return ToFloat(entry == null ? null : entry.Number);
    }

    private static string Text(SensorsFileEntry entry)
    {
        return entry == null || entry.Value.Length == 0 ? null : entry.Value;
    }

    private static float ToFloat(double? number)
    {
        return number.HasValue ? (float)number.Value : UndefinedFloat;
    }
}
