// Part of the stand-ins for the OpenHardwareMonitor library and the CPUID SDK (neither is served):
// this file is compiled into both, and reads the plain text sensors file that a tester edits. Every
// reading either stand-in gives comes from this file; what the file lacks is reported as absent.
//
// Path: the environment variable CAMV2_SENSORS_FILE, else "sensors.txt" in the current folder.
// The file is read again each time the callers refresh their values, so an edit shows on the next
// refresh. A missing file has no entries; a file that cannot be read for another reason (an
// editor holding it, say) keeps the entries of the last good read.
//
// Format: one line per sensor, fields separated by '|', whitespace around each field trimmed:
//
//     hardware type | hardware name | sensor type | sensor name | value
//
// - A line whose first non-blank character is '#' is a comment; blank lines are skipped. A '#'
//   inside a field is text ("CPU Core #1").
// - "hardware type | hardware name" alone names a device that has no sensors.
// - "hardware type | hardware name | sensor type | sensor name" (no value, or an empty one) names a
//   sensor that has no reading. A value that is not a number is no reading either, except where a
//   stand-in documents it as text (sensor type Info and the like).
// - Numbers use '.' as decimal point, whatever the machine's culture is ("45.5").
// - A device is known by its hardware type and name together, so two identical devices need two
//   different names. A later line with the same hardware, sensor type and sensor name replaces the
//   earlier one (keeping the earlier one's place). Types and names are matched ignoring case.
// - Which hardware types and sensor types mean what is written at the top of each stand-in. A line
//   a stand-in has no use for is left to the other one; a line that is not in the format above is
//   skipped and reported once on standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SensorsFileStandIn
{
    /// <summary>
    /// One line of the sensors file.
    /// </summary>
    internal sealed class SensorsFileEntry
    {
        internal SensorsFileEntry(string hardwareType, string hardwareName, string sensorType, string sensorName, string value)
        {
            HardwareType = hardwareType;
            HardwareName = hardwareName;
            SensorType = sensorType;
            SensorName = sensorName;
            Value = value;
            Number = SensorsFile.ParseNumber(value);
        }

        public string HardwareType { get; }

        public string HardwareName { get; }

        /// <summary>
        /// Empty on a line that only names a device.
        /// </summary>
        public string SensorType { get; }

        public string SensorName { get; }

        /// <summary>
        /// The value as written; empty when the line has none.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// The value as a number, or null when it is empty or not a number.
        /// </summary>
        public double? Number { get; }

        public bool IsSensor
        {
            get { return SensorType.Length > 0; }
        }

        public bool HasSensorType(string sensorType)
        {
            return string.Equals(SensorType, sensorType, StringComparison.OrdinalIgnoreCase);
        }

        public bool HasSensorName(string sensorName)
        {
            return string.Equals(SensorName, sensorName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The lines of one device (hardware type and name), in file order.
    /// </summary>
    internal sealed class SensorsFileHardware
    {
        internal SensorsFileHardware(string type, string name)
        {
            Type = type;
            Name = name;
            Sensors = new List<SensorsFileEntry>();
        }

        public string Type { get; }

        public string Name { get; }

        /// <summary>
        /// The sensor lines of this device; lines that only name the device are not in it.
        /// </summary>
        public List<SensorsFileEntry> Sensors { get; }

        public bool HasType(params string[] types)
        {
            foreach (string type in types)
            {
                if (string.Equals(Type, type, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first sensor line with this sensor type and name, or null.
        /// </summary>
        public SensorsFileEntry Find(string sensorType, string sensorName)
        {
            foreach (SensorsFileEntry entry in Sensors)
            {
                if (entry.HasSensorType(sensorType) && entry.HasSensorName(sensorName))
                    return entry;
            }
            return null;
        }
    }

    internal static class SensorsFile
    {
        /// <summary>
        /// Environment variable that holds the sensors file's path.
        /// </summary>
        public const string PathVariable = "CAMV2_SENSORS_FILE";

        /// <summary>
        /// File name used, in the current folder, when the variable is not set.
        /// </summary>
        public const string DefaultFileName = "sensors.txt";

        private static readonly object s_reportLock = new object();
        private static readonly HashSet<string> s_reportedLines = new HashSet<string>();
        private static readonly object s_lastGoodLock = new object();
        private static List<SensorsFileEntry> s_lastGood = new List<SensorsFileEntry>();

        /// <summary>
        /// Full path of the sensors file, worked out anew on each read.
        /// </summary>
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PathVariable);
                if (string.IsNullOrWhiteSpace(path))
                    path = DefaultFileName;
                return Path.GetFullPath(path.Trim());
            }
        }

        /// <summary>
        /// Reads the file. A missing file gives no entries; any other read failure gives the
        /// entries of the last good read again.
        /// </summary>
        public static List<SensorsFileEntry> Read()
        {
            string path;
            string[] lines;
            try
            {
                path = FilePath;
                if (!File.Exists(path))
                    return Remember(new List<SensorsFileEntry>());

                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                }
            }
            catch (FileNotFoundException)
            {
                return Remember(new List<SensorsFileEntry>());
            }
            catch (DirectoryNotFoundException)
            {
                return Remember(new List<SensorsFileEntry>());
            }
            catch (Exception)
            {
                lock (s_lastGoodLock)
                {
                    return new List<SensorsFileEntry>(s_lastGood);
                }
            }

            return Remember(Parse(path, lines));
        }

        private static List<SensorsFileEntry> Remember(List<SensorsFileEntry> entries)
        {
            lock (s_lastGoodLock)
            {
                s_lastGood = new List<SensorsFileEntry>(entries);
            }
            return entries;
        }

        /// <summary>
        /// Turns the file's lines into entries, later duplicates replacing earlier ones.
        /// </summary>
        private static List<SensorsFileEntry> Parse(string path, string[] lines)
        {
            List<SensorsFileEntry> entries = new List<SensorsFileEntry>();
            Dictionary<string, int> positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;

                // At most five fields: a '|' inside the value stays part of the value.
                string[] fields = line.Split(new[] { '|' }, 5);
                for (int f = 0; f < fields.Length; f++)
                    fields[f] = fields[f].Trim();

                bool hardwareOnly = fields.Length == 2;
                bool wellFormed = fields[0].Length > 0 && fields.Length >= 2 && fields[1].Length > 0
                    && (hardwareOnly || (fields.Length >= 4 && fields[2].Length > 0 && fields[3].Length > 0));
                if (!wellFormed)
                {
                    ReportBadLine(path, i + 1, lines[i]);
                    continue;
                }

                SensorsFileEntry entry = hardwareOnly
                    ? new SensorsFileEntry(fields[0], fields[1], "", "", "")
                    : new SensorsFileEntry(fields[0], fields[1], fields[2], fields[3], fields.Length == 5 ? fields[4] : "");

                string key = string.Join("|", entry.HardwareType, entry.HardwareName, entry.SensorType, entry.SensorName);
                int position;
                if (positions.TryGetValue(key, out position))
                {
                    entries[position] = entry;
                }
                else
                {
                    positions.Add(key, entries.Count);
                    entries.Add(entry);
                }
            }

            return entries;
        }

        /// <summary>
        /// Groups entries by device (hardware type and name), devices in order of first appearance.
        /// </summary>
        public static List<SensorsFileHardware> GroupByHardware(IEnumerable<SensorsFileEntry> entries)
        {
            List<SensorsFileHardware> devices = new List<SensorsFileHardware>();
            Dictionary<string, SensorsFileHardware> byKey = new Dictionary<string, SensorsFileHardware>(StringComparer.OrdinalIgnoreCase);

            foreach (SensorsFileEntry entry in entries)
            {
                string key = entry.HardwareType + "|" + entry.HardwareName;
                SensorsFileHardware device;
                if (!byKey.TryGetValue(key, out device))
                {
                    device = new SensorsFileHardware(entry.HardwareType, entry.HardwareName);
                    byKey.Add(key, device);
                    devices.Add(device);
                }

                if (entry.IsSensor)
                    device.Sensors.Add(entry);
            }

            return devices;
        }

        /// <summary>
        /// Parses a number written with '.' as decimal point; null when the text is not one.
        /// </summary>
        public static double? ParseNumber(string text)
        {
            double number;
            if (!string.IsNullOrWhiteSpace(text)
                && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                && !double.IsNaN(number) && !double.IsInfinity(number))
            {
                return number;
            }
            return null;
        }

        private static void ReportBadLine(string path, int lineNumber, string line)
        {
            lock (s_reportLock)
            {
                if (!s_reportedLines.Add(path + "\n" + line))
                    return;
            }

            try
            {
                Console.Error.WriteLine("{0}({1}): not a sensors file line, skipped: {2}", path, lineNumber, line.Trim());
            }
            catch (Exception)
            {
            }
        }
    }
}
