/*
 * Checks the hardware detector against a text sensors file. Each line holds pipe-separated fields:
 * hardware kind, hardware name, reading kind, sensor name and value. The mainboard line has only
 * two fields, and lines turned into # lines drop their readings. StartDetector builds the Computer
 * with the CPUID SDK and all its components. Each Update() reads the file again into _aComputer,
 * so a test can edit the file between passes and see the change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// The detector as the server runs it: built once, then Update() passes, reading the
    /// sensors file named by CAMV2_SENSORS_FILE.
    /// </summary>
    public class DetectorTests : BasePathTest
    {
        /// <summary>
        /// Two cores of one CPU, one mainboard temperature and chassis fan, and RAM; the Info lines
        /// give facts such as code name, TDP, memory size and CAS latency.
        /// </summary>
        private const string Sample =
            "CPU | Test CPU | Clock | CPU Core #1 | 3400\n" +
            "CPU | Test CPU | Clock | CPU Core #2 | 3500\n" +
            "CPU | Test CPU | Load | CPU Core #1 | 12.5\n" +
            "CPU | Test CPU | Load | CPU Core #2 | 30\n" +
            "CPU | Test CPU | Temperature | CPU Core #1 | 45\n" +
            "CPU | Test CPU | Temperature | CPU Core #2 | 47.5\n" +
            "CPU | Test CPU | Info | Code Name | Haswell\n" +
            "CPU | Test CPU | Info | TDP | 84\n" +
            "Mainboard | Test Board\n" +
            "SuperIO | Test SuperIO | Temperature | Motherboard | 38\n" +
            "SuperIO | Test SuperIO | Fan | Chassis Fan #1 | 1200\n" +
            "RAM | Test Memory | Load | Memory | 41.5\n" +
            "RAM | Test Memory | Info | Memory Size | 16000\n" +
            "RAM | Test Memory | Info | CAS Latency | 11\n" +
            "RAM | Test Memory | Clock | Memory | 800\n";

        public DetectorTests()
        {
            // Set for every test in this class, so each detector reads sensors.txt in this test's
            // folder.
            SetSetting("CAMV2_SENSORS_FILE", Path.Combine(_folder, "sensors.txt"));
        }

        private void WriteSensors(string text)
        {
            File.WriteAllText(Path.Combine(_folder, "sensors.txt"), text);
        }

        private static HardwareDetector.Computer StartDetector()
        {
            HardwareDetector.Computer computer = new HardwareDetector.Computer();
            computer.SetSDK(new CPUIDSDK());
            computer.BuildAllComponents();
            // With a host IP set, Update() starts no address lookup (the public one goes off-machine).
            computer._aComputer.NetStatus.HostIP = "127.0.0.1";
            return computer;
        }

        [Fact]
        public void UpdateFillsMyComputerFromTheSensorsFileAndFollowsItsEdits()
        {
            // TopApp is a static option shared across tests; the finally block sets it back to
            // true, so later tests see it on.
            HardwareDetectionOptions.TopApp = false;
            try
            {
                WriteSensors(Sample);
                HardwareDetector.Computer computer = StartDetector();
                computer.Update();
                MyComputer report = computer._aComputer;

                Assert.Equal(new[] { "Test CPU", "Test CPU" }, report.CPUs.Select(a => a.Name));
                Assert.Equal(new[] { 3400.0, 3500.0 }, report.CPUs.Select(a => a.Clock));
                Assert.Equal(new[] { 12.5, 30.0 }, report.CPUs.Select(a => a.Load));
                Assert.Equal(new[] { 45.0, 47.5 }, report.CPUs.Select(a => a.Temperature));
                // The sample has no power line, so the package power reads -1.
                Assert.Equal(-1, report.CPUs[0].Power_Package);
                Assert.Equal(new[] { 38.0 }, report.MainBoard.Temperature);
                Assert.Equal(1200, report.MainBoard.Fans[0].Speed);
                // The single chassis fan shows up both on the mainboard and among the second CPU's
                // fans.
                Assert.Equal(1200, report.CPUs[1].Fans[0].Speed);
                Assert.Equal(41.5, report.RAM.Load);
                // The CPUID SDK's facts, whatever WMI (which Mono lacks) gives before them.
                Assert.Equal("Haswell", report.CPUs[0].CodeName);
                Assert.Equal("84", report.CPUs[0].ThermalDesignPower);
                // Two cores, from the two per-core lines.
                Assert.Equal(2, report.CPUs[0].CoreCount);
                // 41.5% load of a 16000 memory size is 6640, read here as 6.64.
                Assert.Equal(6.64, report.RAM.UsedMemory);
                Assert.Equal("11", report.RAM.CASLatency);
                Assert.Equal("800", report.RAM.Frequency);

                // Edited: other readings (the mainboard temperature too), no CPU temperature and no fan.
                WriteSensors(Sample
                    .Replace("3400", "3900").Replace("| 30", "| 99").Replace("41.5", "80").Replace("Motherboard | 38", "Motherboard | 52")
                    .Replace("CPU | Test CPU | Temperature", "#").Replace("SuperIO | Test SuperIO | Fan", "#"));
                // The same computer is updated in place: report still refers to _aComputer, which
                // now holds the edited values.
                computer.Update();

                Assert.Equal(new[] { 3900.0, 3500.0 }, report.CPUs.Select(a => a.Clock));
                Assert.Equal(new[] { 12.5, 99.0 }, report.CPUs.Select(a => a.Load));
                // With the temperature lines gone, both CPU temperatures go back to -1 instead of
                // keeping 45 and 47.5; the removed fan does the same.
                Assert.Equal(new[] { -1.0, -1.0 }, report.CPUs.Select(a => a.Temperature));
                Assert.Equal(-1, report.MainBoard.Fans[0].Speed);
                Assert.Equal(new[] { 52.0 }, report.MainBoard.Temperature);
                Assert.Equal(80, report.RAM.Load);
            }
            finally
            {
                HardwareDetectionOptions.TopApp = true;
            }
        }

        [Fact]
        public void TopAppsListNamesTheBusyProcess()
        {
            // This process is kept busy: Mono reads no processor time for a running child process.
            WriteSensors(Sample);
            bool stop = false;
            // Volatile read and write make sure the spin loop sees the stop flag set in the
            // finally block.
            Thread spin = new Thread(() => { while (!Volatile.Read(ref stop)) { } });
            spin.Start();
            try
            {
                HardwareDetector.Computer computer = StartDetector();
                computer.Update();

                // The top-apps worker samples twice, 1.5 s apart; the RAM list is filled last.
                Top5[] ram = computer._aComputer.RAM.RAMtop5;
                // Waits at most 100 × 100 ms = 10 s for the fifth RAM entry to get a name.
                for (int i = 0; i < 100 && ram[4].Name == null; i++)
                    Thread.Sleep(100);

                string name = Process.GetCurrentProcess().ProcessName;
                // One spinning thread fills one processor, which is 100 / ProcessorCount percent
                // of the whole machine. Half of that is the bar, e.g. 6.25 with 8 processors.
                Assert.Contains(computer._aComputer.CPUs[0].CPUtop5, a => a.Name == name && a.Value >= 50.0 / Environment.ProcessorCount);
            }
            finally
            {
                Volatile.Write(ref stop, true);
                spin.Join();
            }
        }

        [Fact]
        public void SecondGpuGetsItsOwnSensorsWhenTheFirstLacksThem()
        {
            // GPU A has only a load line; GPU B has its own temperature and fan lines, which have
            // to land on GPUs[1].
            WriteSensors(Sample + "GpuNvidia | GPU A | Load | GPU Core | 20\n" +
                "GpuNvidia | GPU B | Temperature | GPU Core | 60\n" + "GpuNvidia | GPU B | Fan | GPU Fan | 1500\n");
            HardwareDetector.Computer computer = StartDetector();
            computer.Update();

            Assert.Equal(60, computer._aComputer.GPUs[1].Temperature);
            Assert.Equal(1500, computer._aComputer.GPUs[1].GpuFan[0].Speed);
        }

        [Fact]
        public void SecondCoreWithoutLoadReadsNone()
        {
            // Only core 2's load line becomes a # line, so core 1 keeps 12.5 and core 2 reads -1.
            WriteSensors(Sample.Replace("CPU | Test CPU | Load | CPU Core #2", "#"));
            HardwareDetector.Computer computer = StartDetector();
            computer.Update();

            Assert.Equal(new[] { 12.5, -1.0 }, computer._aComputer.CPUs.Select(a => a.Load));
        }
    }
}
