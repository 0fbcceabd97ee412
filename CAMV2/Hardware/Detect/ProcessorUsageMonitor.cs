using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// One process as the top-apps lists see it.
    /// </summary>
    public class ProcessInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Percent of all cores used between the last two samples; 0 on a process's first sample.
        /// </summary>
        public double CpuUsage { get; set; }

        /// <summary>
        /// Working set in bytes.
        /// </summary>
        public long Memory { get; set; }

        internal TimeSpan ProcessorTime;
        internal DateTime SampleTime;
    }

    /// <summary>
    /// Samples the processor time of every process, so each ProcessInfo carries its CPU use since
    /// the previous sample.
    /// </summary>
    public static class ProcessorUsageMonitor
    {
        private static Dictionary<int, ProcessInfo> _samples = new Dictionary<int, ProcessInfo>();

        /// <summary>
        /// The processes of the latest sample; replaced whole, never changed in place.
        /// </summary>
        public static List<ProcessInfo> ProcessList { get; private set; } = new List<ProcessInfo>();

        public static void UpdateProcessList(Process[] processes)
        {
            var samples = new Dictionary<int, ProcessInfo>();
            foreach (Process process in processes)
            {
                try
                {
                    process.Refresh();
                    var info = new ProcessInfo
                    {
                        Id = process.Id,
                        Name = process.ProcessName,
                        Memory = process.WorkingSet64,
                        ProcessorTime = process.TotalProcessorTime,
                        SampleTime = DateTime.UtcNow
                    };
                    ProcessInfo previous;
                    if (_samples.TryGetValue(info.Id, out previous) && previous.Name == info.Name)
                    {
                        double wallTime = (info.SampleTime - previous.SampleTime).TotalMilliseconds * Environment.ProcessorCount;
                        if (wallTime > 0)
                            info.CpuUsage = (info.ProcessorTime - previous.ProcessorTime).TotalMilliseconds / wallTime * 100;
                    }
                    samples[info.Id] = info;
                }
                catch (Exception)
                {
                    // The process has exited or cannot be read: it is left out of this sample.
                }
            }
            _samples = samples;
            ProcessList = new List<ProcessInfo>(samples.Values);
        }
    }
}
