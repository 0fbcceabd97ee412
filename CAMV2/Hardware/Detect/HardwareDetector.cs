/*
 * Collects a live hardware picture into one shared MyComputer object, drawing on several sources.
 * OpenHardwareMonitor supplies a flat sensor list and a count array, a CPUID SDK object supplies
 * CPU, mainboard, memory and extra temperature data, WMI supplies disk, memory, processor and OS
 * details, and a kernel trace session tallies per-process network and disk bytes.
 * BuildAllComponents sizes the CPU, mainboard, RAM, HDD, disk, GPU and network records, and SetSDK
 * hands over the SDK handle; Update does nothing until both have happened. Each Update call takes
 * a fresh OHM snapshot, passes it through the Update* helpers in a fixed order, cleans up
 * temperatures, turns the traced byte counts into rates and may start a background worker for the
 * top-app lists. The trace handlers and the polling code share the pending process lists under
 * locks on those lists, while counters kept in fields between calls throttle the costlier SDK,
 * SMART and disk queries.
 */
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Session;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using OpenHardwareMonitor.Hardware;
using System.Net.NetworkInformation;
using System.Net;
using static CAMV2.Data.HardwareStructure;
using Disk = CAMV2.Data.HardwareStructure.Disk;
using HDD = CAMV2.Data.HardwareStructure.HDD;
using MainBoard = CAMV2.Data.HardwareStructure.MainBoard;
using CAMV2.Core.XMLRecord;
using System.Threading.Tasks;
using CAMV2.Data.Remoting;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Globalization;
using AzureGPUDB;
using CAMV2.Data;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Outer container whose members are an empty constructor and the nested Computer class, which
    /// does all of the detection work.
    /// </summary>
    public class HardwareDetector
    {
        public HardwareDetector()
        {
        }

        /// <summary>
        /// Holds the detection state between polling passes. The counters, caches, first-run flags
        /// and previous counts in its fields only make sense when the same instance is built once
        /// and then updated over and over, and the static flags are shared by every instance.
        /// </summary>
        public class Computer
        {
            /// <summary>
            /// Set when the program was started with -dump as its first argument;
            /// GetMBChipsetFromFile requires it before it parses the dump file.
            /// </summary>
            private static bool _runHWInfoDone = false;
            /// <summary>
            /// Set by the background dump task once its work ends without an exception, including
            /// the case where an existing chipset record made the dump unnecessary.
            /// </summary>
            private static bool _genarateHWInfoDone = false;
            /// <summary>
            /// Cleared after the chipset has been loaded from the JSON record or parsed from the
            /// dump, so either source is read at most once per process.
            /// </summary>
            private static bool _updateMBChipsetOnce = true;

            /// <summary>
            /// Kernel trace session created inside the task that RunNetProcess starts; the using
            /// block there disposes it when Process() returns.
            /// </summary>
            private TraceEventSession s_kernelSession;
            /// <summary>
            /// The single result object: Build* methods allocate its parts and Update* methods fill
            /// them in place, so a rebuild replaces the parts and drops their old values.
            /// </summary>
            public MyComputer _aComputer = new MyComputer();
            /// <summary>
            /// Latest SDK sensor map, keyed by device and then by sensor name; its "MB" entry
            /// supplies the mainboard voltage names and values.
            /// </summary>
            private Dictionary<string, Dictionary<string, double[]>> _cpuidDataDictionary = new Dictionary<string, Dictionary<string, double[]>>();
            /// <summary>
            /// Latest SDK temperature map; GetHDDTempFromCPUID matches its keys against drive
            /// names.
            /// </summary>
            private Dictionary<string, Dictionary<string, double[]>> _cpuidTemperatureDictionary = new Dictionary<string, Dictionary<string, double[]>>();
            /// <summary>
            /// Latest SDK mainboard fan map; its "MB" entry sets the mainboard fan speeds.
            /// </summary>
            private Dictionary<string, Dictionary<string, double[]>> _cpuidMainBoardFanDictionary = new Dictionary<string, Dictionary<string, double[]>>();
            public static bool _isInitialize = false;
            /// <summary>
            /// HDD count recorded by BuildHDD after it has replaced the OHM figure with the WMI
            /// one.
            /// </summary>
            private int _previHDDcounts = 0;
            /// <summary>
            /// Number of Disk records allocated by BuildDisk. Update compares it with the current
            /// count to decide on a rebuild, and UpdateDiskPart1 sizes its counter arrays by it.
            /// </summary>
            private int _previDiskCounts = 0;
            /// <summary>
            /// GPU count seen on the previous Update. It starts at 0, so a machine with no GPUs
            /// never triggers a rebuild, while the first pass that reports GPUs does.
            /// </summary>
            private int _previGPUcounts = 0;
            /// <summary>
            /// Helper that turns the OHM hardware tree into the flat string list and the count
            /// array, and reads values back out of that list by type, sensor kind and 1-based
            /// index.
            /// </summary>
            private HardwareData _dataHW = new HardwareData();
            /// <summary>
            /// True until CheckProcessNetStatus has run once; that first run reports zero totals.
            /// </summary>
            private bool _ifProcessNetStatusFirstRun = true;
            /// <summary>
            /// True until CheckProcessDiskIO has run once; that first run zeroes each entry's total
            /// rate.
            /// </summary>
            private bool _ifProcessDiskIOFirstRun = true;
            private Thread thre = null;
            /// <summary>
            /// Worker for UpdateCPUAndRAM_Top5, kept so Update can see whether the previous worker
            /// is still alive before it starts another.
            /// </summary>
            private Thread thrTop5 = null;
            /// <summary>
            /// Worker that runs GetLocalAndPublicIPs while no host IP is known; kept so only one
            /// such lookup runs at a time.
            /// </summary>
            private Thread thrIP = null;
            /// <summary>
            /// Process snapshot and parallel arrays indexed by position in that snapshot; the top-5
            /// helpers fill and read them, and UpdateCPUAndRAM_Top5 reallocates them on each run.
            /// </summary>
            private Process[] _processes = null;
            private string[] _processName = null;
            private string[] _mainTitle = null;
            private double[] _values = null;
            private double[] _ramValues = null;
            private PerformanceCounter[] _pcProcess = null;
            /// <summary>
            /// Per-drive counters indexed like Disks[]; UpdateDiskPart1 fills them and takes the
            /// first sample, and UpdateDiskPart2 takes the sample that is stored.
            /// </summary>
            private PerformanceCounter[] _diskReadCounter = null;
            private PerformanceCounter[] _diskWriteCounter = null;
            /// <summary>
            /// SDK handle set by SetSDK. While it is null, Update, UpdateCPU, UpdateMainboard and
            /// CpuidSdkGetData return without doing anything.
            /// </summary>
            private CPUIDSDK _cpuid = null;
            /// <summary>
            /// True until the first Update has primed the disk counters.
            /// </summary>
            private bool _ifFirstRun = true;
            /// <summary>
            /// Guards the one-time WMI pass in UpdateHDD that fills drive names and sizes.
            /// </summary>
            private bool _onlyRunOnce = true;
            /// <summary>
            /// Stays true until the SDK returns at least one mainboard temperature; after that
            /// UpdateMainboard no longer writes OHM temperatures.
            /// </summary>
            private bool _ifUseOHMForMBTemp = true;
            /// <summary>
            /// OHM computer whose Hardware tree feeds every snapshot. SetHardwareEnable enables its
            /// sensor groups and opens it, and UpdateGPU may close it and put a new instance here.
            /// </summary>
            private OpenHardwareMonitor.Hardware.Computer _myComputer = new OpenHardwareMonitor.Hardware.Computer();
            /// <summary>
            /// Limits the OHM rebuilds in UpdateGPU to three over the life of this instance.
            /// </summary>
            private int _rebuildOHMCounter = 0;
            private int _regetGpuDataCounter = 0;
            internal bool _stop = false;
            /// <summary>
            /// Per-process TCP byte tallies. The kernel handlers add and update entries,
            /// CheckProcessNetStatus turns them into rates, and additions and removals take a lock
            /// on the list itself.
            /// </summary>
            private List<TcpDataReportArgs> _pendingData = new List<TcpDataReportArgs>();
            /// <summary>
            /// File that BuildAllComponents writes its OHM sensor list to.
            /// </summary>
            private string _openHardwareDataPath = "OpenData.xml";
            /// <summary>
            /// File that GetIpAddress rewrites with the full adapter list on each call.
            /// </summary>
            private string _ethernetPath = "EthernetStatus.xml";
            /// <summary>
            /// SPD manufacturer names from the SDK; Update asks for them again only while this is
            /// null or empty.
            /// </summary>
            private string[] _ramManufacturers = null;
            /// <summary>
            /// Gate for the SDK sensor refresh in CpuidSdkGetData, which runs only while it is 0;
            /// GetHDDTempFromCPUID also checks it.
            /// </summary>
            private int _cpuidSdkGetDataCounter = 0;
            /// <summary>
            /// Cycles from 0 to 4 inside GetHDDTempFromCPUID, so the SDK temperature query runs on
            /// one call out of five.
            /// </summary>
            private int _cpuidSdkGetTemperatureCounter = 0;
            private string[] _exceptNames = new string[] { "loopback", "phone", "pseudo-interface" };
            /// <summary>
            /// True until the first top-apps worker has been started; only that first worker keeps
            /// normal priority.
            /// </summary>
            private bool _firstRun = true;
            /// <summary>
            /// Per-process disk tallies, in KB, fed by the kernel disk handlers and turned into
            /// rates by CheckProcessDiskIO; UpdateDiskPart1 copies a sorted version into
            /// Disks[0].DiskProcess.
            /// </summary>
            private List<DiskDataReportArgs> _pendingDiskData = new List<DiskDataReportArgs>();
            /// <summary>
            /// Last cumulative GPU counter per process ID, so the next pass can work out how much
            /// each process used since then.
            /// </summary>
            private Dictionary<int, long> _gpuCounters = new Dictionary<int, long>();
            /// <summary>
            /// True until the first top-apps pass has refreshed the process list a second time.
            /// </summary>
            private bool _isFirstTime = true;
            /// <summary>
            /// Starts at the minimum date, so the first UpdateHDD call always reloads SMART data.
            /// </summary>
            private DateTime _lastSmartDataLoaded = DateTime.MinValue;
            /// <summary>
            /// Device index map from the SDK. Update fetches it once and passes it to the
            /// temperature and voltage queries.
            /// </summary>
            private Dictionary<uint, List<int>> sdkIndex = null;

            /// <summary>
            /// Initialises the GPU load helper right away, but subscribes to address-change events
            /// only after a 90 s wait on a pool thread, so address changes in that first window do
            /// not trigger a refresh through this handler.
            /// </summary>
            public Computer()
            {
                Task.Run(() =>
                {
                    Thread.Sleep(90000);
                    NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
                });
                try
                {
                    // A failure here is only logged. The constructor still completes, and
                    // UpdateCPUAndRAM_Top5 calls the helper on every pass anyway, where a failure
                    // is caught per process.
                    GPULoadAPIHelper.GPULoadHelperAPI.Initialize();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Re-reads the local addresses and the public IP whenever the system reports an
            /// address change. The public IP service is asked only while PublicIP is still null.
            /// </summary>
            private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
            {
                GetIpAddress(_aComputer);
                GetPublicIP(_aComputer);
            }

            /// <summary>
            /// Stores the SDK handle that enables Update. When -dump is the first argument, it also
            /// starts a background task that writes the SDK dump file, which GetMBChipsetFromFile
            /// reads later.
            /// </summary>
            public void SetSDK(CPUIDSDK sdk)
            {
                _cpuid = sdk;

                // Index 0 of GetCommandLineArgs is the program itself, so the switch is looked for
                // at index 1.
                var commandLineArgs = System.Environment.GetCommandLineArgs();

                //if the string "-dump" attaches program name, then dump hwinfo file in brackground
                if (commandLineArgs.Length > 1 && commandLineArgs[1] == "-dump")
                {
                    // Set before the task starts; GetMBChipsetFromFile waits for both this flag
                    // and _genarateHWInfoDone before it parses the file.
                    _runHWInfoDone = true;
                    Task.Run(() =>
                    {
                        // After a 25 s wait the dump is written only when no chipset record exists
                        // yet; an existing record makes the dump unnecessary.
                        Thread.Sleep(25 * 1000);
                        try
                        {
                            if (!File.Exists("ChipsetRecord.json"))
                            {
                                // Removing an existing dump first means any hwinfo.hwt present
                                // afterwards comes from this run's GenerateDump.
                                if (File.Exists("hwinfo.hwt"))
                                    File.Delete("hwinfo.hwt");

                                Thread.Sleep(200);
                                _cpuid.GenerateDump("hwinfo.hwt");
                            }

                            // Reached only when nothing above threw. An exception is swallowed and
                            // leaves the flag false, so the dump is never parsed in that run.
                            _genarateHWInfoDone = true;
                        }
                        catch (Exception)
                        {
                        }

                    });
                }
            }

            /// <summary>
            /// Allocates one HuePlus record per lighting controller, each with a 3-entry
            /// stripe-count array.
            /// </summary>
            public void BuildPrismLed(int prismCounts)
            {
                try
                {
                    // Replaces any earlier array, so earlier per-controller settings are
                    // discarded. A negative count throws, and the exception is only logged.
                    _aComputer.HuePlusLed = new HuePlus[prismCounts];

                    for (int i = 0; i < prismCounts; i++)
                    {
                        _aComputer.HuePlusLed[i] = new HuePlus()
                        {
                            StripeCountsInChannel = new byte[3]
                        };
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Allocates one GridPlus record per fan hub. Per-channel arrays hold 7 entries while
            /// the fan notification arrays hold 6; keep both lengths if the channel code indexes
            /// them separately.
            /// </summary>
            public void BuildGridPlus(int gridCounts)
            {
                try
                {
                    // The array is rebuilt from scratch on every call, discarding readings and
                    // settings from earlier hubs.
                    _aComputer.GridFanHub = new GridPlus[gridCounts];

                    for (int i = 0; i < gridCounts; i++)
                    {
                        _aComputer.GridFanHub[i] = new GridPlus();
                        _aComputer.GridFanHub[i].DCAmpere = new double[7];
                        _aComputer.GridFanHub[i].ChannelDCVoltage = new double[7];
                        _aComputer.GridFanHub[i].IsChannelConnected = new bool[7];
                        _aComputer.GridFanHub[i].Watt = new double[7];
                        _aComputer.GridFanHub[i].RPM = new int[7];
                        // -1 marks "no speed requested yet" and the previous-speed array starts at
                        // -2, so the first comparison between requested and previous speed always
                        // differs.
                        _aComputer.GridFanHub[i].SetFanSpeedPercentOfChannel = new int[] { -1, -1, -1, -1, -1, -1, -1 };
                        _aComputer.GridFanHub[i].PreviSetFanSpeedPercentOfChannel = new int[] { -2, -2, -2, -2, -2, -2, -2 };
                        // Notification defaults are a 30 W upper limit and a 5.5 to 12.5 V window,
                        // with both notifications on; the RPM lower limits and the per-channel fan
                        // notifications start at 0 and false.
                        _aComputer.GridFanHub[i].WattNotifyUpperLimit = 30;
                        _aComputer.GridFanHub[i].RpmNotifyLowerLimit = new int[6];
                        _aComputer.GridFanHub[i].VoltageNotifyLowerLimit = 5.5;
                        _aComputer.GridFanHub[i].VoltageNotifyUpperLimit = 12.5;
                        _aComputer.GridFanHub[i].WattNotification = true;
                        _aComputer.GridFanHub[i].VoltageNotification = true;
                        _aComputer.GridFanHub[i].ChannelFanNotification = new bool[6];
                        // The hub-wide requested speed uses the same -1 marker as the per-channel
                        // array.
                        _aComputer.GridFanHub[i].SetFanSpeedPercent = -1;
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Allocates one Kraken record per attached cooler; fan, pump and water readings start
            /// at -1 so an unread value can be told apart from a real zero.
            /// </summary>
            public void BuildKraken(uint krakenCounts)
            {
                try
                {
                    // Clearing first means a failed allocation leaves KrakenCooler null rather
                    // than still holding the previous array.
                    _aComputer.KrakenCooler = null;
                    _aComputer.KrakenCooler = new Kraken[krakenCounts];

                    for (int i = 0; i < krakenCounts; i++)
                    {
                        _aComputer.KrakenCooler[i] = new Kraken();
                        // new IntPtr() is IntPtr.Zero, so no device handle is attached yet.
                        _aComputer.KrakenCooler[i].DynamicID = new IntPtr();
                        // The package byte arrays are fixed payloads kept as they stand; their
                        // layout is not interpreted here, so change them only together with the
                        // code that sends them.
                        _aComputer.KrakenCooler[i].RunTimePackage = new byte[] { 0x10, 0, 0, 0xff, 0, 0, 0, 0xff, 0, 0, 0x28, 0, 0, 1, 0, 0, 1, 0, 1 };
                        _aComputer.KrakenCooler[i].OverrideFanPackage = new byte[] { 0x12, 30 };
                        _aComputer.KrakenCooler[i].OverridePumpPackage = new byte[] { 0x13, 30 };
                        _aComputer.KrakenCooler[i].ProfilePackageFanRPM = new byte[] { 0x11, 02, 20, 60, 00, 00, 00, 00, 30, 30, 30, 30, 30, 30 };
                        _aComputer.KrakenCooler[i].ReadBytes = new byte[32];
                        // Notification defaults are a water temperature upper limit of 40 and
                        // lower limits of 400 RPM for both pump and fan.
                        _aComputer.KrakenCooler[i].WaterTempNotifyUpperLimit = 40;
                        _aComputer.KrakenCooler[i].PumpRpmNotifyLowerLimit = 400;
                        _aComputer.KrakenCooler[i].FanRpmNotifyLowerLimit = 400;
                        _aComputer.KrakenCooler[i].Name = "Kraken";
                        _aComputer.KrakenCooler[i].FanSpeed = -1;
                        _aComputer.KrakenCooler[i].WaterTemperature = -1;
                        _aComputer.KrakenCooler[i].PumpSpeed = -1;
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Sizes GPUs from the GPU count in numCounts and reads each GPU's fan count from
            /// consecutive slots starting at Gpu_Fan_Counts. A GPU with no fan sensors still gets
            /// one Fan, so SetValueToGPU can write -1 into GpuFan[0].
            /// </summary>
            private void BuildGPU(int[] numCounts)
            {
                try
                {
                    // Replacing the array drops static details such as MaxCoreClock and
                    // TextureRate, so UpdateGPU reads them again on its next pass.
                    _aComputer.GPUs = new GPU[numCounts[(int)HardwareIndex.Gpu_Counts]];

                    for (int i = 0; i < numCounts[(int)HardwareIndex.Gpu_Counts]; i++)
                    {
                        _aComputer.GPUs[i] = new GPU();

                        if (numCounts[(int)HardwareIndex.Gpu_Fan_Counts + i] > 0)
                        {
                            _aComputer.GPUs[i].GpuFan = new Fan[numCounts[(int)HardwareIndex.Gpu_Fan_Counts + i]];
                            for (int j = 0; j < numCounts[(int)HardwareIndex.Gpu_Fan_Counts + i]; j++)
                            {
                                _aComputer.GPUs[i].GpuFan[j] = new Fan();
                            }
                        }
                        else
                        {
                            _aComputer.GPUs[i].GpuFan = new Fan[1];
                            _aComputer.GPUs[i].GpuFan[0] = new Fan();
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Allocates one CPU record per core by adding up the core counts of four socket slots
            /// starting at Cpu0_Counts. Each record gets one Fan, which UpdateCPU later fills from
            /// mainboard fan 0.
            /// </summary>
            private void BuildCPU(int[] numCounts)
            {
                try
                {
                    int realCpus = 0;
                    // Example: core counts 8, 0, 0, 0 give 8 records, and 8, 8, 0, 0 give 16.
                    for (int i = 0; i < 4; i++)
                    {
                        realCpus += numCounts[(int)HardwareIndex.Cpu0_Counts + i];
                    }

                    _aComputer.CPUs = new CPU[realCpus];

                    for (int i = 0; i < realCpus; i++)
                    {
                        _aComputer.CPUs[i] = new CPU();
                        _aComputer.CPUs[i].Fans = new Fan[1];
                        for (int j = 0; j < 1; j++)
                        {
                            _aComputer.CPUs[i].Fans[j] = new Fan();
                        }
                    }

                    // Only CPUs[0] carries the top-5 list. With no cores counted, indexing CPUs[0]
                    // throws and the catch logs it, which leaves an empty CPUs array.
                    _aComputer.CPUs[0].CPUtop5 = new Top5[5];
                    for (int i = 0; i < 5; i++)
                    {
                        _aComputer.CPUs[0].CPUtop5[i] = new Top5();
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Creates a fresh mainboard record whose temperature and fan arrays are sized from
            /// numCounts; a single -1 entry marks a kind of sensor that does not exist.
            /// </summary>
            private void BuildMainBoard(int[] numCounts)
            {
                try
                {
                    _aComputer.MainBoard = new MainBoard();
                    // Null chipset and south bridge tell UpdateMainboard to ask the SDK for them
                    // on its next pass.
                    _aComputer.MainBoard.ChipSet = null;
                    _aComputer.MainBoard.SouthBridge = null;

                    _aComputer.MainBoard.Temperature = new double[numCounts[(int)HardwareIndex.Mainboard_Temp_Counts]];
                    // A single placeholder voltage pair keeps the arrays non-empty until
                    // CpuidSdkGetData replaces them with SDK readings.
                    _aComputer.MainBoard.VoltageName = new string[] { "Voltage" };
                    _aComputer.MainBoard.VoltageValue = new string[] { "-1" };
                    for (int i = 0; i < numCounts[(int)HardwareIndex.Mainboard_Temp_Counts]; i++)
                    {
                        _aComputer.MainBoard.Temperature[i] = 0;
                    }

                    // With no temperature sensors the array becomes a single -1; for example a
                    // count of 0 gives { -1 } rather than an empty array.
                    if (!(numCounts[(int)HardwareIndex.Mainboard_Temp_Counts] > 0))
                        _aComputer.MainBoard.Temperature = new double[] { -1 };

                    // Fans start at -1 so that an unread speed is told apart from 0 RPM; with no
                    // fan sensors one placeholder fan is still created.
                    if (numCounts[(int)HardwareIndex.Mainboard_Fan_Counts] > 0)
                    {
                        _aComputer.MainBoard.Fans = new Fan[numCounts[(int)HardwareIndex.Mainboard_Fan_Counts]];
                        for (int i = 0; i < numCounts[(int)HardwareIndex.Mainboard_Fan_Counts]; i++)
                        {
                            _aComputer.MainBoard.Fans[i] = new Fan()
                            {
                                Speed = -1
                            };
                        }
                    }
                    else
                    {
                        _aComputer.MainBoard.Fans = new Fan[1];
                        for (int i = 0; i < 1; i++)
                        {
                            _aComputer.MainBoard.Fans[i] = new Fan()
                            {
                                Speed = -1
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Creates empty network status holders. Update reads NetStatus.HostIP and
            /// CheckProcessNetStatus writes into NetStatus, so this has to run before either of
            /// them.
            /// </summary>
            private void BuildNetwork()
            {
                try
                {
                    _aComputer.NetStatus = new Network();
                    _aComputer.NetStatus.NetworkList = new List<string>();
                    _aComputer.NetStatus.NetUseOfCpuProcess = new List<TcpDataReportArgs>();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// The slot count comes from the helper's RamCount, not from numCounts; UpdateRAM fills
            /// at most that many slots.
            /// </summary>
            private void BuildRAM()
            {
                try
                {
                    _aComputer.RAM = new RAM();
                    int ramCounts = _dataHW.RamCount();
                    _aComputer.RAM.RamSlot = new Slot[ramCounts];
                    for (int i = 0; i < ramCounts; i++)
                    {
                        _aComputer.RAM.RamSlot[i] = new Slot();
                    }

                    _aComputer.RAM.RAMtop5 = new Top5[5];
                    for (int i = 0; i < 5; i++)
                    {
                        _aComputer.RAM.RAMtop5[i] = new Top5();
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Counts WMI disk drives whose interface is not USB. On a WMI failure it logs and
            /// returns 0, so BuildHDD then creates no HDD records.
            /// </summary>
            private int GetHDDCounts()
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive where InterfaceType!='USB'");
                    int drives = 0;
                    foreach (ManagementObject wmi_HD in searcher.Get())
                    {
                        drives++;
                    }
                    return drives;
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                    return 0;
                }
            }

            /// <summary>
            /// Writes the WMI drive count into numCounts, so the rest of this call uses the WMI
            /// figure, while the fan counts still come from the OHM slots starting at
            /// Hdd_Fan_Counts.
            /// </summary>
            private void BuildHDD(int[] numCounts)
            {
                try
                {
                    numCounts[(int)HardwareIndex.Hdd_Counts] = GetHDDCounts();
                    _aComputer.HDDs = new HDD[numCounts[(int)HardwareIndex.Hdd_Counts]];
                    _previHDDcounts = numCounts[(int)HardwareIndex.Hdd_Counts];
                    for (int i = 0; i < numCounts[(int)HardwareIndex.Hdd_Counts]; i++)
                    {
                        _aComputer.HDDs[i] = new HDD();
                        // A drive without fan sensors still gets one Fan, which UpdateHDD sets to
                        // -1.
                        if (numCounts[(int)HardwareIndex.Hdd_Fan_Counts + i] > 0)
                        {
                            _aComputer.HDDs[i].Fans = new Fan[numCounts[(int)HardwareIndex.Hdd_Fan_Counts + i]];
                            for (int j = 0; j < numCounts[(int)HardwareIndex.Hdd_Fan_Counts + i]; j++)
                            {
                                _aComputer.HDDs[i].Fans[j] = new Fan();
                            }
                        }
                        else
                        {
                            _aComputer.HDDs[i].Fans = new Fan[1];
                            for (int j = 0; j < 1; j++)
                            {
                                _aComputer.HDDs[i].Fans[j] = new Fan();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Allocates one Disk per drive the helper counts, optical drives included, and gives
            /// Disks[0] the list that will hold per-process disk activity.
            /// </summary>
            private void BuildDisk()
            {
                try
                {
                    _previDiskCounts = _dataHW.DiskCounts();//plus CD Rom
                    _aComputer.Disks = new Disk[_previDiskCounts];
                    int j = 0;

                    for (int i = 0; i < _previDiskCounts; i++)
                    {
                        _aComputer.Disks[j] = new Disk();
                        j++;
                    }
                    // With zero drives Disks[0] does not exist; the exception is logged and Disks
                    // stays an empty array.
                    _aComputer.Disks[0].DiskProcess = new List<DiskDataReportArgs>();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Creates a "% Processor Time" counter per process and primes it, since the first
            /// NextValue of a rate counter returns 0.
            /// </summary>
            private void UpdateCpuTop5Part1()
            {
                try
                {
                    // The arrays are sized by the full process list, so any slot after the last
                    // counter that was created stays null.
                    _processes = Process.GetProcesses();
                    _processName = new string[_processes.Length];
                    _mainTitle = new string[_processes.Length];
                    _values = new double[_processes.Length];
                    _pcProcess = new PerformanceCounter[_processes.Length];

                    // The names filled in here become the counter instance names below.
                    _dataHW.GetProcessName(_processName, _mainTitle, _processes);

                    int ii = 0;
                    foreach (string s in _processName)
                    {
                        try
                        {
                            // ii advances only when a counter is created, so after a failure the
                            // counters no longer line up with _processName.
                            _pcProcess[ii] = new PerformanceCounter("Process", "% Processor Time", s);
                            _pcProcess[ii].NextValue();
                            ii++;
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Reads the primed counters and divides by the logical processor count so each value
            /// is a share of the whole machine; for example 400 on 8 cores becomes 50. It then
            /// sorts the titles by that value in descending order.
            /// </summary>
            private void UpdateCpuTop5Part2()
            {
                try
                {
                    int ii = 0;
                    foreach (string s in _processName)
                    {
                        try
                        {
                            _values[ii] = _pcProcess[ii].NextValue() / Environment.ProcessorCount;
                            ii++;
                        }
                        catch { }
                    }
                    // Sorts the values ascending and reorders the titles along with them;
                    // reversing both then gives descending order, so index 0 is the busiest
                    // process.
                    Array.Sort(_values, _mainTitle);

                    Array.Reverse(_values);
                    Array.Reverse(_mainTitle);
                    ii = 0;
                    // Allows six iterations but stops after five entries. Values above 100 are
                    // clamped, so 137.5 becomes 100, and a null title is shown as N/A. With fewer
                    // than five processes an index past the arrays throws and the catch logs it.
                    for (int i = 0; i < 6; i++)
                    {
                        _aComputer.CPUs[0].CPUtop5[ii].Name = _mainTitle[i] == null ? "N/A" : _mainTitle[i];

                        if (_values[i] > 100)
                        {
                            _values[i] = 100;
                        }

                        _aComputer.CPUs[0].CPUtop5[ii].Value = Math.Round(_values[i], 2);
                        ii++;

                        if (ii == 5)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Starts far in the past so the first disk update runs at once; UpdateDiskPart2 stamps
            /// it after each update.
            /// </summary>
            private DateTime _lastDiskStateUpdate = new DateTime(2000, 1, 1);
            /// <summary>
            /// Counters are cached by drive name, so each drive's counter is created once and keeps
            /// its sampling baseline between passes.
            /// </summary>
            private Dictionary<string, PerformanceCounter> _cachedDiskReadCounter = new Dictionary<string, PerformanceCounter>();
            private Dictionary<string, PerformanceCounter> _cachedDiskWriteCounter = new Dictionary<string, PerformanceCounter>();

            /// <summary>
            /// Does nothing until an hour has passed since the last drive-state update. It creates
            /// or reuses the per-drive read and write counters and takes their first sample. Only
            /// ready, fixed, non-CDFS drives are counted, so j indexes that filtered list.
            /// </summary>
            private void UpdateDiskPart1()
            {
                // Update Hard drive state every 1h.
                if (DateTime.Now - _lastDiskStateUpdate < TimeSpan.FromHours(1))
                    return;

                try
                {
                    int j = 0;
                    // The arrays are sized by the Disk count, which includes drives skipped below,
                    // so trailing slots can stay null.
                    _diskReadCounter = new PerformanceCounter[_previDiskCounts];
                    _diskWriteCounter = new PerformanceCounter[_previDiskCounts];

                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        try
                        {
                            // Reading DriveFormat on a drive that is not ready throws, so IsReady
                            // is tested first. Any other exception for one drive is swallowed by
                            // the surrounding catch and the loop moves on.
                            if (drive.IsReady && drive.DriveFormat != "CDFS" && drive.DriveType == DriveType.Fixed)
                            {
                                try
                                {
                                    if (!_cachedDiskReadCounter.ContainsKey(drive.Name.ToString()))
                                    {
                                        _diskReadCounter[j] = new PerformanceCounter();
                                        _diskWriteCounter[j] = new PerformanceCounter();
                                        _diskReadCounter[j].CategoryName = "LogicalDisk";
                                        _diskReadCounter[j].CounterName = "Disk Read Bytes/sec";
                                        _diskWriteCounter[j].CategoryName = "LogicalDisk";
                                        _diskWriteCounter[j].CounterName = "Disk Write Bytes/sec";
                                        // Instance names are the drive letter plus a colon; for
                                        // example "C:\" becomes "C:", which matches the
                                        // LogicalDisk instance names.
                                        _diskReadCounter[j].InstanceName = drive.Name[0] + ":";
                                        _diskWriteCounter[j].InstanceName = drive.Name[0] + ":";
                                        _cachedDiskReadCounter.Add(drive.Name, _diskReadCounter[j]);
                                        _cachedDiskWriteCounter.Add(drive.Name, _diskWriteCounter[j]);
                                    }
                                    else
                                    {
                                        _diskReadCounter[j] = _cachedDiskReadCounter[drive.Name];
                                        _diskWriteCounter[j] = _cachedDiskWriteCounter[drive.Name];
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorXMLProcess.ExceptionProcess(ex);
                                }

                                // Disks[j] follows the filtered order, so its index can differ
                                // from the drive's position in GetDrives.
                                _aComputer.Disks[j].StatusOK = drive.IsReady;

                                if (drive.IsReady)
                                {
                                    // Original disk and driver data
                                    _aComputer.Disks[j].DiskName = drive.Name.ToString();
                                    _aComputer.Disks[j].DiskFromat = drive.DriveFormat.ToString();
                                    _aComputer.Disks[j].DiskType = drive.DriveType.ToString();
                                    // The integer divisions truncate to whole MiB before the final
                                    // floating divide; for example 500,107,862,016 bytes gives
                                    // 476,940 MiB, which becomes 465.76 GB.
                                    _aComputer.Disks[j].AvailableGB = Math.Round(
                                        drive.AvailableFreeSpace / 1024 / 1024 / 1024.0, 2);
                                    _aComputer.Disks[j].TotalGB = Math.Round(
                                        drive.TotalSize / 1024 / 1024 / 1024.0, 2);

                                    // Example: 100 GB free out of 400 GB gives 75 percent used.
                                    _aComputer.Disks[j].UsedSpace =
                                        (1.0 - _aComputer.Disks[j].AvailableGB / _aComputer.Disks[j].TotalGB) * 100;

                                    // This sample only sets a baseline; the value that is stored
                                    // comes from the sample taken in UpdateDiskPart2.
                                    _diskReadCounter[j].NextValue();
                                    _diskWriteCounter[j].NextValue();

                                    j++;
                                }

                                // Removes at most one entry with an empty image name per drive
                                // visit; the break also stops the enumeration before the removal
                                // can invalidate it.
                                lock (_pendingDiskData)
                                {
                                    foreach (DiskDataReportArgs item in _pendingDiskData)
                                    {
                                        if (item.ImageName == "")
                                        {
                                            _pendingDiskData.Remove(item);
                                            break;
                                        }
                                    }
                                    // Disks[0] gets the whole pending list sorted by total speed.
                                    // It is rebuilt on every fixed drive visited, so the copy from
                                    // the last visit is the one that stays.
                                    _aComputer.Disks[0].DiskProcess = _pendingDiskData.OrderByDescending(x => x.TotalSizeSpeed).ToList();
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Takes the second sample and stamps the update time. Because Part1 checks for less
            /// than an hour and this method checks for more than an hour, the two run in the same
            /// cycle only once the hour has passed.
            /// </summary>
            private void UpdateDiskPart2()
            {
                // Update Hard drive state every 1h.
                if (DateTime.Now - _lastDiskStateUpdate > TimeSpan.FromHours(1))
                    _lastDiskStateUpdate = DateTime.Now;
                else
                    return;

                try
                {
                    int j = 0;
                    // Drives are filtered exactly as in Part1, so that j pairs each drive with the
                    // counter created for it there.
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        try
                        {
                            if (drive.IsReady && drive.DriveFormat != "CDFS" && drive.DriveType == DriveType.Fixed)
                            {
                                // Bytes per second are converted to KB/s by integer division; for
                                // example 1,536,000 becomes 1500.
                                _aComputer.Disks[j].DiskRead = (int)_diskReadCounter[j].NextValue() / 1024;
                                _aComputer.Disks[j].DiskWrite = (int)_diskWriteCounter[j].NextValue() / 1024;
                                j++;
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Only GPUs[0] carries the app name; with no GPU records the call does nothing.
            /// </summary>
            private void SetGpuAppName(string gpuApp)
            {
                try
                {
                    if (_aComputer.GPUs != null && _aComputer.GPUs.Length > 0)
                    {
                        _aComputer.GPUs[0].GpuAppName = gpuApp;
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Runs on its own thread. It fills the GPU app name, the CPU and RAM top-5 lists and
            /// the drive rates, and sleeps 1.5 s between the two disk samples so the rate counters
            /// have an interval to measure.
            /// </summary>
            private void UpdateCPUAndRAM_Top5()
            {
                // HardwareDetectionOptions.TopApp turns the whole worker off, which skips the
                // top-5 lists, the GPU app name and this pass's disk sampling.
                if (!HardwareDetectionOptions.TopApp)
                    return;

                try
                {
                    // Processes whose names start with svchost are removed before the list reaches
                    // the usage monitor, so they never appear in either top-5 list.
                    _processes = Process.GetProcesses().Where(proc => !proc.ProcessName.StartsWith("svchost")).ToArray();
                    ProcessorUsageMonitor.UpdateProcessList(_processes);
                    _processName = new string[_processes.Length];
                    _mainTitle = new string[_processes.Length];
                    _values = new double[_processes.Length];
                    _pcProcess = new PerformanceCounter[_processes.Length];

                    long maxGpuUsage = 0;
                    string gpuAppName = string.Empty;
                    // IDs of the processes seen in this pass, used afterwards to prune
                    // _gpuCounters.
                    List<int> aliveProcessIds = new List<int>();

                    foreach (Process process in _processes)
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(process.ProcessName))
                                continue;

                            aliveProcessIds.Add(process.Id);

                            if (process.ProcessName != "dwm" && process.ProcessName != "Idle")
                            {
                                // The GPU helper returns a cumulative per-process counter. The
                                // delta against the previous pass is what gets compared, so a
                                // process seen for the first time is ranked by its raw total.
                                long gpuUsage = GPULoadAPIHelper.GPULoadHelperAPI.IsGPUProcess(process.Id);
                                if (gpuUsage > 0)
                                {
                                    if (_gpuCounters.ContainsKey(process.Id))
                                    {
                                        long gpuUsageDelta = gpuUsage - _gpuCounters[process.Id];
                                        _gpuCounters[process.Id] = gpuUsage;
                                        gpuUsage = gpuUsageDelta;
                                    }
                                    else
                                    {
                                        _gpuCounters.Add(process.Id, gpuUsage);
                                    }

                                    // The first process with usage wins outright; a later one
                                    // replaces it only when strictly larger, and only then may its
                                    // window title be preferred over the process name.
                                    if (maxGpuUsage == 0)
                                    {
                                        maxGpuUsage = gpuUsage;
                                        gpuAppName = process.ProcessName;
                                    }
                                    else if (gpuUsage > maxGpuUsage)
                                    {
                                        maxGpuUsage = gpuUsage;
                                        gpuAppName = process.ProcessName;
                                        if (!string.IsNullOrEmpty(process.MainWindowTitle))
                                            gpuAppName = process.MainWindowTitle;
                                    }
                                }
                            }

                            // Called after every process, so GPUs[0] shows the current leader as
                            // the loop goes on; an empty name is written while no process with GPU
                            // usage has been found.
                            SetGpuAppName(gpuAppName);
                        }
                        catch { }
                    }

                    try
                    {
                        // Counters of exited processes are dropped so the dictionary does not grow
                        // and a reused process ID does not inherit an old total.
                        foreach (int processId in _gpuCounters.Keys.ToList())
                        {
                            if (!aliveProcessIds.Contains(processId))
                                _gpuCounters.Remove(processId);
                        }
                    }
                    catch (InvalidOperationException) { }

                    // Part1 and Part2 bracket the 1.5 s sleep. Outside the hourly window both
                    // return at once and only the sleep remains.
                    UpdateDiskPart1();
                    Thread.Sleep(1500);

                    // The first pass refreshes the process list twice so CPU usage has two samples
                    // to compare before ranking.
                    if (_isFirstTime)
                    {
                        ProcessorUsageMonitor.UpdateProcessList(_processes);
                        _isFirstTime = false;
                    }

                    // Idle and System are left out of both rankings.
                    List<ProcessInfo> topCpuProcesses = ProcessorUsageMonitor.ProcessList
                        .Where(a => a.Name != "Idle" && a.Name != "System")
                        .OrderByDescending(a => a.CpuUsage)
                        .Take(6)
                        .ToList();
                    // Take(6) may return fewer than 5 entries; the indexing then throws and is
                    // caught below, which leaves the remaining slots unchanged.
                    for (int i = 0; i < 5; i++)
                    {
                        _aComputer.CPUs[0].CPUtop5[i].Name = topCpuProcesses[i].Name;
                        _aComputer.CPUs[0].CPUtop5[i].Value = Math.Round(topCpuProcesses[i].CpuUsage, 2);
                    }

                    List<ProcessInfo> topRamProcesses = ProcessorUsageMonitor.ProcessList
                        .Where(a => a.Name != "Idle" && a.Name != "System")
                        .OrderByDescending(a => a.Memory)
                        .Take(6)
                        .ToList();
                    for (int i = 0; i < 5; i++)
                    {
                        _aComputer.RAM.RAMtop5[i].Name = topRamProcesses[i].Name;
                        // Memory is divided in integer arithmetic before rounding, so the MB value
                        // is already whole; for example 157,286,400 bytes gives 150.
                        _aComputer.RAM.RAMtop5[i].Value = Math.Round((double)(topRamProcesses[i].Memory / 1024 / 1024), 2);
                    }

                    UpdateDiskPart2();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Takes the two disk samples 1.6 s apart within one call. Like the other callers, it
            /// only has an effect once the hourly window has passed.
            /// </summary>
            private void UpdateDiskTop5()
            {
                UpdateDiskPart1();
                Thread.Sleep(1600);
                UpdateDiskPart2();
            }

            /// <summary>
            /// Strips trailing spaces only; for example "Disk 1  " becomes "Disk 1". Tabs and
            /// leading spaces stay, and null or empty input is returned unchanged.
            /// </summary>
            private string RemoveSpaceInTail(string words)
            {
                try
                {
                    if (!string.IsNullOrEmpty(words))
                    {
                        while (words.Length > 0 && words[words.Length - 1] == ' ')
                        {
                            words = words.Remove(words.Length - 1);
                        }
                    }
                    return words;
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                    return words;
                }
            }

            /// <summary>
            /// The temperature query from the SDK runs only when this counter is 1 and the data
            /// counter is not, which is once per five calls because the counter wraps after 4. This
            /// keeps the SDK from being queried on every pass.
            /// </summary>
            private void GetHDDTempFromCPUID()
            {
                try
                {
                    if (_cpuidSdkGetTemperatureCounter == 1 && _cpuidSdkGetDataCounter != 1)
                    {
                        _cpuidTemperatureDictionary = _cpuid.UpdateSensorTemperature();
                        List<string> sensorKeys = new List<string>();

                        if (_cpuidTemperatureDictionary != null)
                        {
                            sensorKeys = _cpuidTemperatureDictionary.Keys.ToList();
                            // With the dictionary present, every drive is reset to -1 first, so a
                            // drive with no matching sensor reports -1 until the next query.
                            for (int i = 0; i < _aComputer.HDDs.Length; i++)
                            {
                                _aComputer.HDDs[i].Temperature = -1;
                                for (int j = 0; j < sensorKeys.Count; j++)
                                {
                                    // The device name is the part of the sensor key after the
                                    // first comma, with trailing spaces removed.
                                    string deviceName = sensorKeys[j].Remove(0, sensorKeys[j].IndexOf(",") + 1);
                                    deviceName = RemoveSpaceInTail(deviceName);

                                    // The match runs both ways: either the key contains the drive
                                    // name, or the drive name contains the device part of the key.
                                    // A key without a comma is used whole, because IndexOf gives
                                    // -1 and Remove(0, 0) removes nothing.
                                    if (sensorKeys[j].Contains(_aComputer.HDDs[i].Name) || _aComputer.HDDs[i].Name.Contains(deviceName))
                                    {
                                        // Only the first sensor of the matched device is taken,
                                        // and only the first element of its values.
                                        foreach (KeyValuePair<string, double[]> sensor in _cpuidTemperatureDictionary[sensorKeys[j]])
                                        {
                                            _aComputer.HDDs[i].Temperature = sensor.Value[0];
                                            break;
                                        }
                                        // A matched sensor key is removed so the next drive cannot
                                        // take the same reading.
                                        sensorKeys.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    _cpuidSdkGetTemperatureCounter++;
                    if (_cpuidSdkGetTemperatureCounter > 4)
                        _cpuidSdkGetTemperatureCounter = 0;
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// The WMI pass runs once and fills names and sizes in reverse index order, so the last
            /// WMI disk lands in HDDs[0]. Size is converted to GiB with integer division, so
            /// 500,107,862,016 bytes gives 465.
            /// </summary>
            private void UpdateHDD(int[] numCounts, List<string> listForNewStructure)
            {
                try
                {
                    if (_onlyRunOnce)
                    {
                        _onlyRunOnce = false;
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive where InterfaceType!='USB'");
                        // Extra WMI drives beyond the array push the index below zero; the access
                        // then throws IndexOutOfRangeException, which is swallowed without
                        // decrementing the index again.
                        int hddIndex = _aComputer.HDDs.Length - 1;
                        foreach (ManagementObject wmi_HD in searcher.Get())
                        {
                            try
                            {
                                _aComputer.HDDs[hddIndex].TotalSpace = (ulong)wmi_HD["Size"] / 1073741824;
                                _aComputer.HDDs[hddIndex].Name = wmi_HD["Model"].ToString();
                                hddIndex--;
                            }
                            catch (IndexOutOfRangeException) { }
                            catch (Exception)
                            {
                                // Any other failure, such as a missing Size or Model, still uses
                                // up the slot and names it Unknown HDD.
                                _aComputer.HDDs[hddIndex].Name = "Unknown HDD";
                                hddIndex--;
                            }
                        }
                    }

                    // OHM drives are matched to records by name containment, because the OHM list
                    // and the WMI-filled array are built independently.
                    List<IHardware> ohmHdds = _myComputer.Hardware.Where(a => a.HardwareType == HardwareType.HDD).ToList();

                    // SMART data is reloaded for every drive every 30 minutes, or on every pass
                    // while any drive still has none.
                    bool reloadSmartData = DateTime.Now - _lastSmartDataLoaded > TimeSpan.FromMinutes(30) || _aComputer.HDDs.Where(a => a.SmartData == null).Count() > 0;
                    if (reloadSmartData)
                        _lastSmartDataLoaded = DateTime.Now;

                    for (int i = 0; i < numCounts[(int)HardwareIndex.Hdd_Counts]; i++)
                    {
                        try
                        {
                            // The first OHM drive whose name appears inside the record's WMI model
                            // name supplies the Used Space sensor. Otherwise the value comes from
                            // the flat list's HDD load entry for drive i + 1. A sensor without a
                            // value throws and skips the rest of this drive.
                            IHardware ohmHdd = ohmHdds.Where(a => _aComputer.HDDs[i].Name.Contains(a.Name)).FirstOrDefault();
                            if (ohmHdd != null)
                            {
                                ISensor usedSpaceSensor = ohmHdd.Sensors.Where(a => a.Name == "Used Space").FirstOrDefault();
                                if (usedSpaceSensor != null)
                                    _aComputer.HDDs[i].UsedSpace = (double)usedSpaceSensor.Value.Value;
                                else
                                    _aComputer.HDDs[i].UsedSpace = _dataHW.GetListValue(listForNewStructure, "HDD", "Load", 1, i + 1);
                            }
                            else
                                _aComputer.HDDs[i].UsedSpace = _dataHW.GetListValue(listForNewStructure, "HDD", "Load", 1, i + 1);

                            // Fan counts come from the numCounts slots starting at Hdd_Fan_Counts,
                            // one slot per drive.
                            if (numCounts[(int)HardwareIndex.Hdd_Fan_Counts + i] > 0)
                            {
                                for (int j = 0; j < numCounts[(int)HardwareIndex.Hdd_Fan_Counts + i]; j++)
                                {
                                    _aComputer.HDDs[i].Fans[j].Speed = _dataHW.GetListValue(listForNewStructure, "HDD", "Fan", j + 1, i + 1);
                                }
                            }
                            else
                            {
                                for (int j = 0; j < 1; j++)
                                {
                                    _aComputer.HDDs[i].Fans[j].Speed = -1;
                                }
                            }

                            // ohmHdds[i] assumes the OHM list is in the same order as HDDs; an
                            // index past its end throws and the per-drive catch skips the rest of
                            // that drive.
                            if (ohmHdds[i] is OpenHardwareMonitor.Hardware.HDD.ISmartDataSupport)
                            {
                                // The drive letters of OHM drive i are copied onto every record
                                // whose name contains that drive's name, not only onto record i.
                                for (int k = 0; k < _aComputer.HDDs.Length; k++)
                                {
                                    if (_aComputer.HDDs[k].Name.Contains(ohmHdds[i].Name))
                                        _aComputer.HDDs[k].Drives = ((OpenHardwareMonitor.Hardware.HDD.ISmartDataSupport)ohmHdds[i]).GetDrives().Select(a => a.Name).ToArray();
                                }
                            }

                            if (reloadSmartData)
                            {
                                // SMART attributes are mapped field by field into HDDSmartData
                                // records. If several OHM drives match one record, the last match
                                // wins.
                                for (int k = 0; k < ohmHdds.Count; k++)
                                {
                                    if (_aComputer.HDDs[i].Name.Contains(ohmHdds[k].Name))
                                    {
                                        _aComputer.HDDs[i].SmartData = ((OpenHardwareMonitor.Hardware.HDD.ISmartDataSupport)ohmHdds[k]).GetSmartData()
                                            .Select(a => new HDDSmartData()
                                            {
                                                Description = a.Description,
                                                Firmware = a.Firmware,
                                                ID = a.ID,
                                                Physical = a.Physical,
                                                RawValue = a.RawValue,
                                                Thres = a.Thres,
                                                Value = a.Value,
                                                Worst = a.Worst
                                            })
                                            .ToArray();
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    // HDD temperatures come only from the SDK, on the throttled schedule inside
                    // GetHDDTempFromCPUID.
                    GetHDDTempFromCPUID();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Fills GPU j from the flat OHM list for the given type string; j + 1 is the 1-based
            /// hardware index the list helpers expect. Fan speeds use the numCounts slots starting
            /// at Gpu_Fan_Counts, and a GPU without fan sensors gets -1 in its placeholder fan.
            /// </summary>
            private void SetValueToGPU(int[] numCounts, List<string> listForNewStructure, string GPUtype, int j)
            {
                try
                {
                    _aComputer.GPUs[j].Name = _dataHW.GetListHardwareName(listForNewStructure, GPUtype, j + 1);
                    _aComputer.GPUs[j].Temperature = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Temperature", "GPU Core", j + 1);
                    _aComputer.GPUs[j].CoreClock = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Clock", "GPU Core", j + 1);
                    _aComputer.GPUs[j].MemoryClock = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Clock", "GPU Memory", j + 1);
                    _aComputer.GPUs[j].ShaderClock = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Clock", "GPU Shader", j + 1);
                    _aComputer.GPUs[j].CoreLoad = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Load", "GPU Core", j + 1);
                    _aComputer.GPUs[j].MemoryControlLoad = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Load", "GPU Memory Controller", j + 1);
                    _aComputer.GPUs[j].VideoEngineLoad = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Load", "GPU Video Engine", j + 1);
                    _aComputer.GPUs[j].FanControl = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Control", "GPU Fan", j + 1);
                    _aComputer.GPUs[j].MemoryLoad = _dataHW.GetListValueLocateToName(listForNewStructure, GPUtype, "Load", "GPU Memory", j + 1);

                    if (numCounts[(int)HardwareIndex.Gpu_Fan_Counts + j] > 0)
                    {
                        for (int i = 0; i < numCounts[(int)HardwareIndex.Gpu_Fan_Counts + j]; i++)
                        {
                            _aComputer.GPUs[j].GpuFan[i].Speed = _dataHW.GetListValue(listForNewStructure, GPUtype, "Fan", i + 1, j + 1);
                        }
                    }
                    else
                    {
                        _aComputer.GPUs[j].GpuFan[0].Speed = -1;
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Static GPU details are read once, while MaxCoreClock is still 0. The vendor branch
            /// is chosen by whether any NVIDIA GPU exists, not by GPU i itself.
            /// </summary>
            private void UpdateGPU(int[] numCounts, List<string> listForNewStructure)
            {
                try
                {
                    // GPU i is paired with the i-th OHM GPU. When OHM lists fewer, the index
                    // throws and the per-GPU catch skips that GPU for this pass.
                    List<IHardware> ohmGpus = _myComputer.Hardware.Where(a => a.HardwareType == HardwareType.GpuAti || a.HardwareType == HardwareType.GpuNvidia).ToList();

                    for (int i = 0; i < numCounts[(int)HardwareIndex.Gpu_Counts]; i++)
                    {
                        try
                        {
                            IHardwareInfo hardwareInfo;
                            // A missing key throws and skips the rest of this GPU's pass. If the
                            // exception comes after MaxCoreClock has been set, the fields after it
                            // are not retried, because this block runs only while MaxCoreClock is
                            // 0.
                            if (_aComputer.GPUs[i].MaxCoreClock == 0)
                            {
                                if (ohmGpus[i] is IHardwareInfo)
                                {
                                    hardwareInfo = (IHardwareInfo)ohmGpus[i];
                                    Dictionary<string, object> infoValues = (Dictionary<string, object>)hardwareInfo.Values;

                                    // Clocks are divided by 1000 and memory size by 1024 before
                                    // rounding; for example 1,860,000 becomes 1860.
                                    _aComputer.GPUs[i].MaxCoreClock = Math.Round((double)infoValues["Core Clock(Max)"] / 1000);
                                    _aComputer.GPUs[i].MaxMemoryCock = Math.Round((double)infoValues["Memory Clock(Max)"] / 1000);
                                    _aComputer.GPUs[i].MemorySize = Math.Round((double)infoValues["Memory Size"] / 1024);
                                    // Memory Bandwidth goes through Convert, so any boxed numeric
                                    // type works, whereas the clock and size casts above need
                                    // values boxed as double.
                                    _aComputer.GPUs[i].MemoryBandwidth = Math.Round(Convert.ToDouble(infoValues["Memory Bandwidth"]), 2);
                                    _aComputer.GPUs[i].BiosVersion = (string)infoValues["Bios Version"];
                                    _aComputer.GPUs[i].DriverVersion = (string)infoValues["Driver Version"];

                                    if (infoValues.ContainsKey("Shaders"))
                                        _aComputer.GPUs[i].Shaders = Convert.ToInt32(infoValues["Shaders"]);

                                    if (infoValues.ContainsKey("Memory Type"))
                                        _aComputer.GPUs[i].MemoryType = (string)infoValues["Memory Type"];

                                    // The subvendor string is expected to hold the vendor code at
                                    // characters 4 to 7; shorter strings throw and skip this GPU.
                                    _aComputer.GPUs[i].Manufacturer = NVIDIAGpuDBHelper.GetVendor(infoValues["SubVendorID"].ToString().Substring(4, 4));

                                    if (infoValues.ContainsKey("Boost Core Clock(Max)"))
                                        _aComputer.GPUs[i].BooseCoreClock = (double)infoValues["Boost Core Clock(Max)"];
                                    else
                                        _aComputer.GPUs[i].BooseCoreClock = -1;

                                    try
                                    {
                                        // The SLI or CrossFire key is chosen by this GPU's OHM
                                        // hardware type; a missing key leaves the flag unchanged.
                                        if (ohmGpus[i].HardwareType == HardwareType.GpuAti)
                                            _aComputer.GPUs[i].SLI_CrossFire = (bool)infoValues["CrossFire"];
                                        else
                                            _aComputer.GPUs[i].SLI_CrossFire = (bool)infoValues["SLI"];
                                    }
                                    catch (Exception) { }
                                }
                            }

                            if (_dataHW.GetListHardwareName(listForNewStructure, "GpuNvidia", 1) != "-1")
                            {
                                _aComputer.GPUs[i].IsNvidia = true;
                                // ReferenceName takes the name as it stood before SetValueToGPU
                                // refreshes it in this pass.
                                _aComputer.GPUs[i].ReferenceName = _aComputer.GPUs[i].Name;
                                SetValueToGPU(numCounts, listForNewStructure, "GpuNvidia", i);

                                if (_aComputer.GPUs[i].TextureRate == 0)
                                {
                                    // The lookup strips the vendor prefix shown from the OHM name.
                                    // Example: a MaxCoreClock of 1860 and 64 ROPs give a PixelRate
                                    // of 1860 × 64 / 1e6 = 0.11904.
                                    NVIDIAGPU nvidiaInfo = NVIDIAGpuDBHelper.GetGPUInfo(ohmGpus[i].Name.Replace("NVIDIA ", ""));
                                    if (nvidiaInfo != null)
                                    {
                                        // Fill rates are the maximum core clock times the ROP or
                                        // TMU count, scaled by 1e6. They are computed only while
                                        // TextureRate is still 0, so a database miss causes a
                                        // retry on the next pass.
                                        _aComputer.GPUs[i].PixelRate = _aComputer.GPUs[i].MaxCoreClock * nvidiaInfo.ROP / 1e6;
                                        _aComputer.GPUs[i].TextureRate = _aComputer.GPUs[i].MaxCoreClock * nvidiaInfo.TMU / 1e6;
                                        _aComputer.GPUs[i].MemoryType = nvidiaInfo.RAM;
                                        _aComputer.GPUs[i].TDP = nvidiaInfo.TDP;
                                        _aComputer.GPUs[i].Technology = nvidiaInfo.Process;
                                        _aComputer.GPUs[i].BusWidth = nvidiaInfo.MemoryBus;
                                        _aComputer.GPUs[i].CodeName = nvidiaInfo.GPU;
                                    }
                                }
                            }
                            else
                            {
                                _aComputer.GPUs[i].IsNvidia = false;
                                SetValueToGPU(numCounts, listForNewStructure, "GpuAti", i);

                                // With several AMD GPUs and no core load, the OHM computer is
                                // closed and recreated, at most three times. The new instance is
                                // not opened until the next SetHardwareEnable call.
                                if (numCounts[(int)HardwareIndex.Gpu_Counts] > 1 && _aComputer.GPUs[i].CoreLoad < 0 && _rebuildOHMCounter < 3)
                                {
                                    _myComputer.Close();
                                    _myComputer = new OpenHardwareMonitor.Hardware.Computer();
                                    _rebuildOHMCounter++;
                                }

                                if (_aComputer.GPUs[i].TextureRate == 0)
                                {
                                    // The database lookup uses the VendorID value and the current
                                    // name. Hardware without IHardwareInfo throws on the cast and
                                    // skips this GPU for the pass.
                                    hardwareInfo = (IHardwareInfo)ohmGpus[i];
                                    Dictionary<string, object> infoValues = (Dictionary<string, object>)hardwareInfo.Values;
                                    AMDGPU amdInfo = AMDGpuDBHelper.GetGPUInfo(infoValues["VendorID"].ToString(), _aComputer.GPUs[i].Name);
                                    if (amdInfo != null)
                                    {
                                        _aComputer.GPUs[i].PixelRate = _aComputer.GPUs[i].MaxCoreClock * amdInfo.ROP / 1e6;
                                        _aComputer.GPUs[i].TextureRate = _aComputer.GPUs[i].MaxCoreClock * amdInfo.TMU / 1e6;
                                        _aComputer.GPUs[i].TDP = amdInfo.TDP;
                                        _aComputer.GPUs[i].Shaders = amdInfo.Shaders;
                                        _aComputer.GPUs[i].Technology = amdInfo.Process;
                                        _aComputer.GPUs[i].BusWidth = amdInfo.MemoryBus;
                                        _aComputer.GPUs[i].ReferenceName = amdInfo.Name;
                                        _aComputer.GPUs[i].CodeName = amdInfo.GPU;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Flattens the per-socket cores into CPUs[] in socket-major order. numCounts[5] is
            /// used as the socket count, and every socket uses Cpu0's core count.
            /// </summary>
            private void UpdateCPU(int[] numCounts, List<string> listForNewStructure)
            {
                try
                {
                    if (_cpuid == null)
                        return;

                    int cpuIndex = 0;
                    for (int i = 0; i < numCounts[Counts.CPUcount]; i++)
                    {
                        // Example: two sockets of four cores fill CPUs[0] to CPUs[3] from socket 0
                        // and CPUs[4] to CPUs[7] from socket 1.
                        for (int j = 0; j < numCounts[(int)HardwareIndex.Cpu0_Counts]; j++)
                        {
                            _aComputer.CPUs[cpuIndex].Name = _dataHW.GetListHardwareName(listForNewStructure, "CPU", i + 1);
                            // Clock and multiplier come from the SDK, while temperature, load and
                            // package power come from the flat OHM list; package power is the same
                            // socket-level value for every core of that socket.
                            _aComputer.CPUs[cpuIndex].Clock = _cpuid.GetProcessorCoreClockFrequency(i, j);
                            _aComputer.CPUs[cpuIndex].Multiplier = _cpuid.GetProcessorCoreClockMultiplier(i, j).ToString();
                            // Update later overwrites these temperatures with SDK readings
                            // whenever that SDK call succeeds.
                            _aComputer.CPUs[cpuIndex].Temperature = _dataHW.GetListValue(listForNewStructure, "CPU", "Temperature", j + 1, i + 1);
                            _aComputer.CPUs[cpuIndex].Load = _dataHW.GetListValue(listForNewStructure, "CPU", "Load", j + 1, i + 1);
                            _aComputer.CPUs[cpuIndex].Power_Package = _dataHW.GetListValue(listForNewStructure, "CPU", "Power", 1, i + 1);

                            if (_aComputer.MainBoard != null && _aComputer.MainBoard.Fans != null && _aComputer.MainBoard.Fans.Length > 0)
                                _aComputer.CPUs[cpuIndex].Fans[0].Speed = _aComputer.MainBoard.Fans[0].Speed;

                            cpuIndex++;
                        }
                    }

                    try
                    {
                        // If several processors are reported, the last one's MaxClockSpeed is the
                        // one kept.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor");
                        foreach (ManagementBaseObject processor in searcher.Get())
                        {
                            _aComputer.CPUs[0].MaxClock = (uint)processor["MaxClockSpeed"];
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }

                    // CoreCount is the total number of records across all sockets.
                    _aComputer.CPUs[0].CoreCount = _aComputer.CPUs.Length;

                    // The static SDK fields below are fetched only while null, and a missing value
                    // is stored as "-1" so it is not fetched again.
                    if (_aComputer.CPUs[0].CodeName == null)
                    {
                        _aComputer.CPUs[0].CodeName = _cpuid.GetProcessorCodeName(0);
                        _aComputer.CPUs[0].CodeName = string.IsNullOrEmpty(_aComputer.CPUs[0].CodeName) ? "-1" : _aComputer.CPUs[0].CodeName;
                    }

                    if (_aComputer.CPUs[0].ThermalDesignPower == null)
                    {
                        float tdp = _cpuid.GetProcessorTDP(0);
                        _aComputer.CPUs[0].ThermalDesignPower = tdp > 0 ? tdp.ToString() : "-1";
                    }

                    if (_aComputer.CPUs[0].Package == null)
                    {
                        _aComputer.CPUs[0].Package = _cpuid.GetProcessorPackage(0);
                        _aComputer.CPUs[0].Package = string.IsNullOrEmpty(_aComputer.CPUs[0].Package) ? "-1" : _aComputer.CPUs[0].Package;
                    }

                    if (_aComputer.CPUs[0].ManufacturingProcess == null)
                    {
                        float manufacturingProcess = _cpuid.GetProcessorManufacturingProcess(0);
                        if (manufacturingProcess > 0)
                        {
                            // The SDK value is treated as micrometres. Below 0.1 it is shown in
                            // nanometres with rounding, so 0.014 becomes 14nm.
                            if (manufacturingProcess < 0.1f)
                                _aComputer.CPUs[0].ManufacturingProcess = ((int)(manufacturingProcess * 1000f + 0.5f)).ToString() + "nm";
                            else
                                _aComputer.CPUs[0].ManufacturingProcess = manufacturingProcess.ToString() + "um";
                        }
                        else
                            _aComputer.CPUs[0].ManufacturingProcess = "-1";
                    }

                    float voltageId = _cpuid.GetProcessorVoltageID(0);
                    if (voltageId > 0)
                        _aComputer.CPUs[0].CoreVoltage = ((int)(voltageId * 100f + 0.5f) / 100f).ToString();
                    else
                        _aComputer.CPUs[0].CoreVoltage = "-1";

                    float busFrequency = _cpuid.GetBusFrequency();
                    if (busFrequency > 0)
                        _aComputer.CPUs[0].BusSpeed = ((int)(busFrequency * 10f + 0.5f) / 10f).ToString();
                    else
                        _aComputer.CPUs[0].BusSpeed = "-1";

                    // CPUs[0]'s multiplier is rewritten with an "x " prefix on every pass, after
                    // the loop above stored the bare value.
                    _aComputer.CPUs[0].Multiplier = "x " + _cpuid.GetProcessorCoreClockMultiplier(0, 0).ToString();

                    if (_aComputer.CPUs[0].BaseClock == null)
                    {
                        float stockClock = _cpuid.GetProcessorStockClockFrequency(0);
                        if (stockClock > 0)
                            _aComputer.CPUs[0].BaseClock = ((int)(stockClock * 10f + 0.5f) / 10f).ToString();
                        else
                            _aComputer.CPUs[0].BaseClock = "-1";
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// The chipset is taken from the saved JSON record when it exists. Otherwise, once the
            /// background dump has finished, it is parsed from the dump and saved so later runs
            /// skip the dump.
            /// </summary>
            private void GetMBChipsetFromFile()
            {
                try
                {
                    // A JSON record that exists is always used first. Loading it clears the flag,
                    // so the dump branch below never runs afterwards.
                    if (_updateMBChipsetOnce && File.Exists("ChipsetRecord.json"))
                    {
                        _updateMBChipsetOnce = false;
                        MainBoard chipsetRecord = new MainBoard();
                        XMLProcessHelper.LoadJsonRecord<MainBoard>(ref chipsetRecord, "ChipsetRecord.json", "ChipsetRecord_damaged.json");
                        _aComputer.MainBoard.ChipSet = chipsetRecord.ChipSet;
                        _aComputer.MainBoard.SouthBridge = chipsetRecord.SouthBridge;
                    }

                    // All four conditions must hold: the dump was requested, the dump task has
                    // finished, no record has been loaded yet, and the dump file exists.
                    if (_genarateHWInfoDone && _updateMBChipsetOnce && _runHWInfoDone && File.Exists("hwinfo.hwt"))
                    {
                        StreamReader reader = new StreamReader("hwinfo.hwt");
                        try
                        {
                            // The flag is cleared before parsing, so a dump that lacks either line
                            // is read only once and nothing gets saved.
                            _updateMBChipsetOnce = false;
                            bool northBridgeFound = false;
                            bool southBridgeFound = false;
                            string line = "";

                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.Contains("Northbridge"))
                                {
                                    // The label and any tabs are removed from the matching line;
                                    // for example "Northbridge\tX" becomes "X", and spaces are
                                    // kept.
                                    _aComputer.MainBoard.ChipSet = line.Replace("Northbridge", "").Replace("\t", "");
                                    northBridgeFound = true;
                                }

                                if (line.Contains("Southbridge"))
                                {
                                    _aComputer.MainBoard.SouthBridge = line.Replace("Southbridge", "").Replace("\t", "");
                                    southBridgeFound = true;
                                }

                                if (northBridgeFound && southBridgeFound)
                                {
                                    // Saved only once both lines have been seen. The whole live
                                    // mainboard record is saved, and later loads take only its two
                                    // chipset fields from it.
                                    XMLProcessHelper.SaveJsonRecord<MainBoard>(_aComputer.MainBoard, "ChipsetRecord.json");
                                    break;
                                }
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            ErrorXMLProcess.ExceptionProcess(ex);
                            reader.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Fills the mainboard name, battery voltage, OHM temperatures and the static chipset
            /// and BIOS strings. Each static string is asked from the SDK only while null, and an
            /// empty answer becomes "N/A", so each is asked for at most once.
            /// </summary>
            private void UpdateMainboard(int[] numCounts, List<string> listForNewStructure)
            {
                try
                {
                    if (_cpuid == null)
                        return;

                    // VBat is first looked up by the sensor name VBat among mainboard voltages,
                    // where -1 means not found; the broader name search runs only when the board
                    // has voltage sensors at all.
                    _aComputer.MainBoard.VBat = _dataHW.GetListValueLocateToName(listForNewStructure, "Mainboard", "Voltage", "VBat", 1);
                    if (_aComputer.MainBoard.VBat == -1 && _dataHW.GetListSensorTypeCount(listForNewStructure, "Mainboard", "Voltage", 1) > 0)
                    {
                        _aComputer.MainBoard.VBat = _dataHW.GetListValueJustSensorName(listForNewStructure, "VBAT", 1);
                    }

                    _aComputer.MainBoard.Name = _dataHW.GetListHardwareName(listForNewStructure, "Mainboard", 1);
                    // A board that OHM lists under SuperIO instead of Mainboard still gets a name
                    // from that entry.
                    if (_aComputer.MainBoard.Name == "-1")
                    {
                        _aComputer.MainBoard.Name = _dataHW.GetListHardwareName(listForNewStructure, "SuperIO", 1);
                    }

                    if (_ifUseOHMForMBTemp)
                    {
                        try
                        {
                            // Runs only until the SDK provides temperatures. An index beyond the
                            // array throws, and the empty catch skips the remaining slots.
                            for (int i = 0; i < numCounts[(int)HardwareIndex.Mainboard_Temp_Counts]; i++)
                            {
                                _aComputer.MainBoard.Temperature[i] = _dataHW.GetListValue(listForNewStructure, "Mainboard", "Temperature", i + 1, 1);
                            }
                        }
                        catch (Exception) { }
                    }

                    if (_aComputer.MainBoard.ChipSet == null)
                        _aComputer.MainBoard.ChipSet = _cpuid.GetNorthBridgeModel();
                    if (string.IsNullOrEmpty(_aComputer.MainBoard.ChipSet))
                        _aComputer.MainBoard.ChipSet = "N/A";

                    if (_aComputer.MainBoard.SouthBridge == null)
                        _aComputer.MainBoard.SouthBridge = _cpuid.GetSouthBridgeModel();
                    if (string.IsNullOrEmpty(_aComputer.MainBoard.SouthBridge))
                        _aComputer.MainBoard.SouthBridge = "N/A";

                    if (_aComputer.MainBoard.BIOSVendor == null)
                        _aComputer.MainBoard.BIOSVendor = _cpuid.GetBIOSVendor();
                    if (string.IsNullOrEmpty(_aComputer.MainBoard.BIOSVendor))
                        _aComputer.MainBoard.BIOSVendor = "N/A";

                    if (_aComputer.MainBoard.BIOSVersion == null)
                        _aComputer.MainBoard.BIOSVersion = _cpuid.GetBIOSVersion();
                    if (string.IsNullOrEmpty(_aComputer.MainBoard.BIOSVersion))
                        _aComputer.MainBoard.BIOSVersion = "N/A";

                    if (_aComputer.MainBoard.BIOSDate == null)
                        _aComputer.MainBoard.BIOSDate = _cpuid.GetBIOSDate();
                    if (string.IsNullOrEmpty(_aComputer.MainBoard.BIOSDate))
                        _aComputer.MainBoard.BIOSDate = "N/A";
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// SDK mainboard temperatures replace the OHM ones from then on. The named board drops
            /// three readings when it has more than three. A reading outside 10 to 110 °C is
            /// written only into a slot that holds no value in that range either (such as the
            /// zeros of a freshly sized array).
            /// </summary>
            private void UpdateMainboardTempAndVWithCpuid()
            {
                try
                {
                    // The SDK returns one array per sensor, and only element 0 of each is used.
                    List<double[]> mainboardTemps = _cpuid.GetMainboardTempData(sdkIndex);
                    RecordFlow.SaveFlowLog("GetMainboardData(sdkIndex)--done");

                    if (mainboardTemps.Count > 0)
                    {
                        _ifUseOHMForMBTemp = false;

                        if (_aComputer.MainBoard.Name != "ASUS Z97M-PLUS")
                        {
                            if (_aComputer.MainBoard.Temperature == null || _aComputer.MainBoard.Temperature.Length != mainboardTemps.Count)
                                _aComputer.MainBoard.Temperature = new double[mainboardTemps.Count];
                        }
                        else
                        {
                            if (mainboardTemps.Count > 3)
                            {
                                if (_aComputer.MainBoard.Temperature == null || _aComputer.MainBoard.Temperature.Length != mainboardTemps.Count - 3)
                                    _aComputer.MainBoard.Temperature = new double[mainboardTemps.Count - 3];
                            }
                            else
                            {
                                if (_aComputer.MainBoard.Temperature == null || _aComputer.MainBoard.Temperature.Length != mainboardTemps.Count)
                                    _aComputer.MainBoard.Temperature = new double[mainboardTemps.Count];
                            }
                        }

                        // Example: a slot holding 0 takes any reading, even 5, while a slot
                        // holding 45 keeps its value when the new reading is 130 but takes a new
                        // reading of 50.
                        for (int i = 0; i < _aComputer.MainBoard.Temperature.Length; i++)
                        {
                            if (_aComputer.MainBoard.Temperature[i] < 10 || _aComputer.MainBoard.Temperature[i] > 110
                                || (mainboardTemps[i][0] >= 10 && mainboardTemps[i][0] <= 110))
                                _aComputer.MainBoard.Temperature[i] = Math.Round(mainboardTemps[i][0], 2);
                        }
                    }

                    // A VBat outside 0 to 3.4 V is read again from the 3.3 V rail; a result
                    // outside 2.7 to 3.4 V falls back to a fixed 3.3.
                    if (_aComputer.MainBoard.VBat <= 0 || _aComputer.MainBoard.VBat > 3.4)
                    {
                        _aComputer.MainBoard.VBat = _cpuid.GetMainboardV3V(sdkIndex);
                        // Example: a VBat of -1 causes the reread; a reread of 3.36 is kept, while
                        // 2.5 becomes 3.3.
                        if (_aComputer.MainBoard.VBat <= 2.7 || _aComputer.MainBoard.VBat > 3.4)
                            _aComputer.MainBoard.VBat = 3.3;
                    }

                    RecordFlow.SaveFlowLog("set MainBoard temp--done");
                }
                catch (Exception ex)
                {
                    RecordFlow.SaveFlowLog("Update() error point 2");
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Sensor data is refreshed only while the counter is 0, and the counter is reset once
            /// it passes 6. Nothing in this method increments it.
            /// </summary>
            private void CpuidSdkGetData()
            {
                try
                {
                    if (_cpuid == null)
                        return;

                    if (_cpuidSdkGetDataCounter == 0)
                    {
                        _cpuidDataDictionary = _cpuid.UpdateSensor();

                        if (_cpuidDataDictionary != null && _cpuidDataDictionary.ContainsKey("MB"))
                        {
                            // Voltage names come straight from the keys of the "MB" entry, and the
                            // values array is reallocated only when the count changes; each value
                            // is stored as the string of element 0.
                            _aComputer.MainBoard.VoltageName = _cpuidDataDictionary["MB"].Keys.ToArray();

                            if (_aComputer.MainBoard.VoltageValue.Length != _aComputer.MainBoard.VoltageName.Length)
                                _aComputer.MainBoard.VoltageValue = new string[_aComputer.MainBoard.VoltageName.Length];

                            for (int i = 0; i < _aComputer.MainBoard.VoltageName.Length; i++)
                            {
                                _aComputer.MainBoard.VoltageValue[i] = _cpuidDataDictionary["MB"][_aComputer.MainBoard.VoltageName[i]][0].ToString();
                            }
                        }

                        // Fan data is fetched in the same gated pass as the sensor refresh.
                        _cpuidMainBoardFanDictionary = _cpuid.GetMainboardFanData();

                        if (_cpuidMainBoardFanDictionary != null && _cpuidMainBoardFanDictionary.ContainsKey("MB"))
                        {
                            string[] fanNames = _cpuidMainBoardFanDictionary["MB"].Keys.ToArray();

                            if (fanNames != null && fanNames.Length > 0)
                            {
                                // The fan array is rebuilt only when the sensor count changes, so
                                // existing Fan objects keep their identity between passes.
                                if (_aComputer.MainBoard.Fans == null || _aComputer.MainBoard.Fans.Length != fanNames.Length)
                                {
                                    _aComputer.MainBoard.Fans = new Fan[fanNames.Length];
                                    for (int i = 0; i < fanNames.Length; i++)
                                        _aComputer.MainBoard.Fans[i] = new Fan() { Speed = -1 };
                                }

                                for (int i = 0; i < fanNames.Length; i++)
                                    _aComputer.MainBoard.Fans[i].Speed = _cpuidMainBoardFanDictionary["MB"][fanNames[i]][0];
                            }
                            else
                            {
                                // An "MB" entry with no fan keys resets the fans to one -1
                                // placeholder, while a missing "MB" entry leaves the fans
                                // unchanged.
                                _aComputer.MainBoard.Fans = new Fan[1];
                                _aComputer.MainBoard.Fans[0] = new Fan();
                                _aComputer.MainBoard.Fans[0].Speed = -1;
                            }
                        }
                    }

                    if (_cpuidSdkGetDataCounter > 6)
                        _cpuidSdkGetDataCounter = 0;
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Slot type and capacity are filled once, while slot 0 has no type. Capacity goes from
            /// bytes to MB; for example 8,589,934,592 becomes 8192. At most RamSlot.Length modules
            /// are read.
            /// </summary>
            private void UpdateRAM(int[] numCounts, List<string> listForNewStructure)
            {
                try
                {
                    // The RAM load percentage comes from the flat OHM list on every pass and is
                    // the basis for the used and free figures below.
                    _aComputer.RAM.Load = _dataHW.GetListValue(listForNewStructure, "RAM", "Load", 1, 1);

                    if (_aComputer.RAM.RamSlot.Length > 0 && _aComputer.RAM.RamSlot[0].Type == null)
                    {
                        if (_cpuid != null)
                        {
                            // SDK type codes 1 to 10 map to names, and any other code gives an
                            // empty string. Without the SDK, slot 0's type stays null, so the WMI
                            // capacity read below repeats on every pass.
                            int memoryType = _cpuid.GetMemoryType();
                            string memoryTypeName = "";
                            switch (memoryType)
                            {
                                case 1:
                                    memoryTypeName = "SPM";
                                    break;
                                case 2:
                                    memoryTypeName = "RDRAM";
                                    break;
                                case 3:
                                    memoryTypeName = "EDO";
                                    break;
                                case 4:
                                    memoryTypeName = "FPM";
                                    break;
                                case 5:
                                    memoryTypeName = "SDRAM";
                                    break;
                                case 6:
                                    memoryTypeName = "DDR";
                                    break;
                                case 7:
                                    memoryTypeName = "DDR2";
                                    break;
                                case 8:
                                    memoryTypeName = "FB-DDR2";
                                    break;
                                case 9:
                                    memoryTypeName = "DDR3";
                                    break;
                                case 10:
                                    memoryTypeName = "DDR4";
                                    break;
                                default:
                                    memoryTypeName = "";
                                    break;
                            }
                            // Only slot 0 records the memory type.
                            _aComputer.RAM.RamSlot[0].Type = memoryTypeName;
                        }

                        ManagementScope scope = new ManagementScope();
                        ObjectQuery query = new ObjectQuery("SELECT * FROM  Win32_PhysicalMemory");
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                        ManagementObjectCollection memoryModules = searcher.Get();
                        int slotIndex = 0;
                        bool allSlotsFilled = false;

                        // Modules fill the slots in WMI order. With more modules than slots the
                        // loop stops after the last slot; with fewer, the remaining slots keep
                        // their defaults.
                        foreach (ManagementObject module in memoryModules)
                        {
                            foreach (PropertyData property in module.Properties)
                            {
                                if (property.Name == "Capacity")
                                {
                                    _aComputer.RAM.RamSlot[slotIndex].Capacity = long.Parse(property.Value.ToString()) / 1024 / 1024;
                                    if (slotIndex == _aComputer.RAM.RamSlot.Length - 1)
                                        allSlotsFilled = true;
                                    slotIndex++;
                                }
                            }

                            if (allSlotsFilled)
                                break;
                        }
                    }

                    if (_cpuid != null)
                    {
                        int memorySize = _cpuid.GetMemorySize();

                        // The used and free figures are computed only when the SDK reports the
                        // size as defined.
                        if (_cpuid.IS_I_DEFINED(memorySize))
                        {
                            // Used memory is the load percentage times the SDK size; for example
                            // 40% of 16,000 gives 6,400, reported as 6.4.
                            double usedMemory = _aComputer.RAM.Load / 100.0 * memorySize;
                            double availableMemory = memorySize - usedMemory;
                            _aComputer.RAM.UsedMemory = Math.Round(usedMemory / 1000, 2);
                            _aComputer.RAM.AvailableMemory = Math.Round(availableMemory / 1000, 2);
                        }

                        if (_aComputer.RAM.CASLatency == null)
                        {
                            float casLatency = _cpuid.GetMemoryCASLatency();
                            // Timings are rounded to one decimal; for example 15.96 gives
                            // (int)(159.6 + 0.5) = 160, shown as 16. Zero or negative readings
                            // become N/A, which also stops later fetches.
                            if (casLatency > 0)
                                _aComputer.RAM.CASLatency = ((int)(casLatency * 10.0 + 0.5) / 10f).ToString();
                            else
                                _aComputer.RAM.CASLatency = "N/A";
                        }

                        if (_aComputer.RAM.RASToCASDelay == null)
                        {
                            float rasToCasDelay = _cpuid.GetMemoryRAStoCASDelay();
                            if (rasToCasDelay > 0)
                                _aComputer.RAM.RASToCASDelay = ((int)(rasToCasDelay * 10.0 + 0.5) / 10f).ToString();
                            else
                                _aComputer.RAM.RASToCASDelay = "N/A";
                        }

                        if (_aComputer.RAM.RASPrecharge == null)
                        {
                            float rasPrecharge = _cpuid.GetMemoryRASPrecharge();
                            if (rasPrecharge > 0)
                                _aComputer.RAM.RASPrecharge = ((int)(rasPrecharge * 10.0 + 0.5) / 10f).ToString();
                            else
                                _aComputer.RAM.RASPrecharge = "N/A";
                        }

                        if (_aComputer.RAM.TRAS == null)
                        {
                            float tras = _cpuid.GetMemoryTRAS();
                            if (tras > 0)
                                _aComputer.RAM.TRAS = ((int)(tras * 10.0 + 0.5) / 10f).ToString();
                            else
                                _aComputer.RAM.TRAS = "N/A";
                        }

                        float memoryFrequency = _cpuid.GetMemoryClockFrequency();
                        if (memoryFrequency > 0)
                            _aComputer.RAM.Frequency = Math.Round((double)memoryFrequency, 2, MidpointRounding.AwayFromZero).ToString();
                        else
                            _aComputer.RAM.Frequency = "N/A";

                        for (int i = 0; i < _aComputer.RAM.RamSlot.Length; i++)
                        {
                            // VDD is read for every slot index, including slots without a module.
                            _aComputer.RAM.RamSlot[i].VDD = _cpuid.GetSPDModulesVDD(i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Inserts a colon after every two characters; for example "A1B2C3" becomes "A1:B2:C3".
            /// Input that already has colons is returned as it is, and an empty string ends in the
            /// catch branch.
            /// </summary>
            public static string AddColonForMacAddress(string macAddress)
            {
                try
                {
                    // Null input throws here as well and returns the error marker from the catch.
                    if (macAddress.Contains(":"))
                        return macAddress;

                    string result = "";
                    int pairCounter = 0;
                    foreach (char c in macAddress)
                    {
                        result += c.ToString();
                        if (pairCounter == 1)
                        {
                            result += ":";
                            pairCounter = -1;
                        }
                        pairCounter++;
                    }

                    // Even-length input leaves a trailing colon, which is removed here.
                    if (result[result.Length - 1] == ':')
                        result = result.Remove(result.Length - 1);

                    return result;
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                    return "MacAddressAddColonError";
                }
            }

            /// <summary>
            /// Sets the flag to 1 on the first up, non-loopback, non-tunnel adapter with an IPv4
            /// address. Adapters named VMware and link-local Hyper-V addresses are skipped.
            /// </summary>
            public static void DetectNetWorkOnOff(ref int internetOnOff)
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in interfaces)
                {
                    if (adapter.Name.Contains("VMware") || adapter.Description.Contains("VMware"))
                        continue;

                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        continue;

                    if (adapter.OperationalStatus != OperationalStatus.Up)
                        continue;

                    UnicastIPAddressInformationCollection addresses = adapter.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation ip in addresses)
                    {
                        // The colon test keeps only dotted IPv4 text.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.ToString().Contains(":"))
                        {
                            string address = ip.Address.ToString();
                            if (address.StartsWith("169.254") && adapter.Description.Contains("Hyper-V"))
                                continue;

                            internetOnOff = 1;
                            return;
                        }
                    }
                }

                // Reached only when no adapter qualified.
                internetOnOff = 0;
            }

            /// <summary>
            /// Refreshes the host name, the OS caption and the local IPv4 details, saves every
            /// adapter's identity to the adapter file, and passes changed IP details on to
            /// LoginAccountAPI. The parameter has the same name as the field, and the callers pass
            /// that field.
            /// </summary>
            private void GetIpAddress(MyComputer _aComputer)
            {
                try
                {
                    if (_aComputer.NetStatus == null)
                        return;

                    _aComputer.NetStatus.HostName = Dns.GetHostName();
                    // The host name is also handed to LoginAccountAPI on every call.
                    LoginAccountAPI.HostName = _aComputer.NetStatus.HostName;

                    // The OS caption is queried only while null; a failure is logged and retried
                    // on the next call.
                    if (_aComputer.NetStatus.OsVersion == null)
                    {
                        try
                        {
                            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                            foreach (ManagementObject os in searcher.Get())
                            {
                                _aComputer.NetStatus.OsVersion = os["Caption"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorXMLProcess.ExceptionProcess(ex);
                        }
                    }

                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    if (interfaces == null)
                        return;

                    List<EthernetXMLStructure> ethernetList = new List<EthernetXMLStructure>();

                    // Every adapter is written to the file, including those skipped below for
                    // being virtual, loopback or down.
                    foreach (NetworkInterface adapter in interfaces)
                    {
                        ethernetList.Add(new EthernetXMLStructure()
                        {
                            Description = adapter.Description,
                            Id = adapter.Id,
                            Name = adapter.Name
                        });

                        if (adapter.Name.Contains("VMware") || adapter.Description.Contains("VMware") || adapter.Description.ToLower().Contains("virtualbox"))
                            continue;

                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                            continue;

                        if (adapter.OperationalStatus != OperationalStatus.Up)
                            continue;

                        UnicastIPAddressInformationCollection addresses = adapter.GetIPProperties().UnicastAddresses;
                        foreach (UnicastIPAddressInformation ip in addresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.ToString().Contains(":"))
                            {
                                string address = ip.Address.ToString();
                                if (address.StartsWith("169.254") && adapter.Description.Contains("Hyper-V"))
                                    continue;

                                // Every qualifying address overwrites the last, so the final
                                // matching adapter wins.
                                _aComputer.NetStatus.HostIP = ip.Address.ToString();
                                // GetPhysicalAddress().ToString() gives hex digits without
                                // separators, the form AddColonForMacAddress turns into
                                // colon-separated pairs.
                                _aComputer.NetStatus.MacAddress = adapter.GetPhysicalAddress().ToString();
                                // The mask is read together with its address, so host IP, MAC and
                                // mask always come from the same adapter.
                                _aComputer.NetStatus.SubNetMask = ip.IPv4Mask.ToString();
                            }
                        }
                    }

                    // The adapter file is rewritten on each call, even when nothing has changed.
                    XMLProcessHelper.SaveXMLRecord<EthernetXMLStructure>(ethernetList, _ethernetPath);

                    // The account record is updated only when the local IP changes.
                    if (LoginAccountAPI.LocalHostIps != _aComputer.NetStatus.HostIP)
                    {
                        LoginAccountAPI.LocalHostIps = _aComputer.NetStatus.HostIP;
                        LoginAccountAPI.MacAddress = _aComputer.NetStatus.MacAddress;
                        LoginAccountAPI.SubnetMask = _aComputer.NetStatus.SubNetMask;
                        LoginAccountAPI.UpdateThisPcIpsForLatestAccount();
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// The service lookup is tried first; only an exception switches to the plain HTTP
            /// lookup. The value is kept once set, so it is fetched again only while it is null.
            /// </summary>
            private void GetPublicIP(MyComputer _aComputer)
            {
                bool useFallback = false;

                try
                {
                    if (_aComputer.NetStatus == null)
                        return;

                    if (_aComputer.NetStatus.PublicIP == null)
                    {
                        _aComputer.NetStatus.PublicIP = CAMDataAPIService.GetClientIP();
                    }
                }
                catch
                {
                    useFallback = true;
                }

                if (useFallback)
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            // The fallback URL comes from the PublicIPUrl app setting. The
                            // downloaded text is stored as returned, and any failure stores "No
                            // Connecting" instead.
                            string publicIp = client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["PublicIPUrl"]);
                            _aComputer.NetStatus.PublicIP = publicIp;
                        }
                    }
                    catch
                    {
                        _aComputer.NetStatus.PublicIP = "No Connecting";
                    }
                }
            }

            /// <summary>
            /// Thread entry that Update uses while no host IP is known; it runs the same two
            /// lookups as the address-change handler.
            /// </summary>
            private void GetLocalAndPublicIPs()
            {
                GetIpAddress(_aComputer);
                GetPublicIP(_aComputer);
            }

            /// <summary>
            /// Enables the fan controller, HDD, mainboard, CPU, RAM and GPU groups and opens the
            /// OHM computer. Update calls this on every pass, which also opens a computer that
            /// UpdateGPU has just recreated.
            /// </summary>
            public void SetHardwareEnable()
            {
                try
                {
                    _myComputer.FanControllerEnabled = true;
                    _myComputer.HDDEnabled = true;
                    _myComputer.MainboardEnabled = true;
                    _myComputer.CPUEnabled = true;
                    _myComputer.RAMEnabled = true;
                    _myComputer.GPUEnabled = true;
                    _myComputer.Open();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Setup pass: takes an OHM snapshot, writes its sensor list to the OHM data file and
            /// sizes every record from the count array. The array has 100 slots that
            /// SaveHardwareData fills at HardwareIndex positions. Update dereferences MainBoard,
            /// RAM, NetStatus and the CPU list without building them, so this has to run first.
            /// </summary>
            public void BuildAllComponents()
            {
                try
                {
                    SetHardwareEnable();
                    int[] numCounts = new int[100];
                    List<string> listForNewStructure = new List<string>();

                    _dataHW.SaveHardwareData(_myComputer.Hardware, listForNewStructure, numCounts);
                    XMLProcessHelper.SaveXMLRecord<List<string>>(listForNewStructure, _openHardwareDataPath);

                    BuildCPU(numCounts);
                    BuildMainBoard(numCounts);
                    BuildRAM();
                    BuildHDD(numCounts);
                    BuildDisk();
                    BuildGPU(numCounts);
                    BuildNetwork();
                    // The region is resolved here and kept, since FindPCLocationRegion only works
                    // while RegionName is null.
                    FindPCLocationRegion();
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            public void FindPCLocationRegion()
            {
                try
                {
                    if (_aComputer.RegionName == null)
                    {
                        // Takes the text up to and including the last ")" of the culture name and
                        // drops the bracket; for example "English (United States)" gives "United
                        // States".
                        Regex regionRegex = new Regex("([\\w+\\s*\\.*]+\\))");
                        Match match = regionRegex.Match(CultureInfo.CurrentCulture.EnglishName);
                        // A culture name without ")" gives no match and N/A.
                        _aComputer.RegionName = match.Value.Length == 0 ? "N/A" : match.Value.Substring(0, match.Value.Length - 1);

                        // A leading space captured by the match is removed.
                        if (_aComputer.RegionName != null && _aComputer.RegionName[0] == ' ')
                            _aComputer.RegionName = _aComputer.RegionName.Remove(0, 1);
                    }
                }
                catch (Exception ex)
                {
                    _aComputer.RegionName = "N/A";
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Readings outside 5 to 120 °C are replaced by the average of readings inside 10 to
            /// 120 °C. If none are valid, Average throws, and the GPU pass is skipped with it.
            /// </summary>
            private void CalculateReasonableTemperature()
            {
                try
                {
                    double averageTemperature = _aComputer.CPUs
                        .Where(a => a.Temperature > 10 && a.Temperature < 120)
                        .Average(a => a.Temperature);

                    for (int i = 0; i < _aComputer.CPUs.Length; i++)
                    {
                        // Example: readings 45, 55 and 0 average to 50 over the two valid ones,
                        // and the 0 becomes 50. The averaging test (above 10) and the replacement
                        // test (below 5) differ, so a reading of 7 is neither averaged nor
                        // replaced.
                        if (_aComputer.CPUs[i].Temperature < 5 || _aComputer.CPUs[i].Temperature > 120)
                            _aComputer.CPUs[i].Temperature = Math.Round(averageTemperature, 2);
                    }

                    if (_aComputer.GPUs != null && _aComputer.GPUs.Length > 0)
                    {
                        averageTemperature = _aComputer.GPUs
                            .Where(a => a.Temperature > 10 && a.Temperature < 120)
                            .Average(a => a.Temperature);

                        for (int i = 0; i < _aComputer.GPUs.Length; i++)
                        {
                            if (_aComputer.GPUs[i].Temperature < 5 || _aComputer.GPUs[i].Temperature > 120)
                                _aComputer.GPUs[i].Temperature = Math.Round(averageTemperature, 2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// One polling pass. Order matters: the OHM snapshot (numCounts and
            /// listForNewStructure) must be taken before any Update* call reads it, and mainboard
            /// fans are read before UpdateCPU copies fan 0 into each CPU.
            /// </summary>
            public void Update()
            {
                if (_cpuid == null)
                    return;

                //	Suspended to update data for back-end testing (didn't connect to any hardware while simulating controllers)
                if (TestEnviormentState.SuspendHardwareUpdate)
                    return;

                try
                {
                    try
                    {
                        RecordFlow.SaveFlowLog("Update()--start");
                        // A failed SDK refresh is logged, and the pass continues with whatever SDK
                        // data was there before.
                        _cpuid.RefreshInformation();
                        RecordFlow.SaveFlowLog("RefreshInformation()--done");

                        // The device index map from the SDK is fetched once and reused by every
                        // later temperature and voltage query.
                        if (sdkIndex == null)
                        {
                            sdkIndex = _cpuid.GetInterestDevice();
                            RecordFlow.SaveFlowLog("GetInterestDevice()--done");
                        }
                    }
                    catch (Exception ex)
                    {
                        RecordFlow.SaveFlowLog("Update() error point 1");
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }

                    // The drive count is compared on every pass. A change rebuilds Disks, which
                    // clears DiskRead and the other per-drive values until they are measured
                    // again.
                    int nowDiskCount = _dataHW.DiskCounts();
                    RecordFlow.SaveFlowLog("get DiskCounts()--done");

                    // Disk records are rebuilt only when the drive count changes, so the per-drive
                    // counters stay aligned with Disks[j].
                    if (_previDiskCounts != nowDiskCount)
                    {
                        RecordFlow.SaveFlowLog("(_previDiskCounts != _nowDiskCount)");
                        BuildDisk();
                        RecordFlow.SaveFlowLog("BuildDisk()--done");

                        _previDiskCounts = nowDiskCount;
                    }

                    SetHardwareEnable();
                    RecordFlow.SaveFlowLog("SetHardwareEnable()--done");
                    // A fresh 100-slot count array and sensor list are built per pass, and all the
                    // helpers below read this same snapshot.
                    int[] numCounts = new int[100];
                    List<string> listForNewStructure = new List<string>();

                    _dataHW.SaveHardwareData(_myComputer.Hardware, listForNewStructure, numCounts);

                    //open the local network interface status to GUI
                    if (string.IsNullOrEmpty(_aComputer.NetStatus.HostIP))
                    {
                        try
                        {
                            // Only one IP lookup thread runs at a time; a new one starts on a
                            // later pass while HostIP is still empty.
                            if (thrIP == null || !thrIP.IsAlive)
                            {
                                thrIP = new Thread(GetLocalAndPublicIPs);
                                thrIP.IsBackground = true;
                                thrIP.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorXMLProcess.ExceptionProcess(ex);
                        }
                    }

                    // The SDK voltage and fan refresh runs before UpdateMainboard and before the
                    // SDK temperature merge below.
                    CpuidSdkGetData();
                    RecordFlow.SaveFlowLog("SaveHardwareData()--done");

                    UpdateMainboard(numCounts, listForNewStructure);
                    RecordFlow.SaveFlowLog("UpdateMainboard()--done");
                    // Priming the disk counters on the first pass gives the second NextValue call
                    // in UpdateDiskPart2 a baseline to measure against.
                    if (_ifFirstRun)
                    {
                        _ifFirstRun = false;

                        UpdateDiskPart1();
                        RecordFlow.SaveFlowLog("UpdateDiskPart1()x2--done");
                    }

                    // SDK mainboard temperatures are merged after UpdateMainboard has written the
                    // OHM values for this pass.
                    UpdateMainboardTempAndVWithCpuid();

                    UpdateHDD(numCounts, listForNewStructure);
                    RecordFlow.SaveFlowLog("UpdateHDD()--done");

                    UpdateCPU(numCounts, listForNewStructure);
                    RecordFlow.SaveFlowLog("UpdateCPU()--done");

                    //In NB510_03/03 if head unit has not connected, must avoid null refence exception in the following statements
                    try
                    {
                        if (_aComputer.CPUs.Length > 0)
                        {
                            string sensorName = string.Empty;
                            // CPUs without their own reading from the SDK inherit the last reading
                            // that was found, or the previous CPU 0 value if none was found.
                            List<double[]> tmpCPUTemp = _cpuid.GetCPUTemperature(sdkIndex, ref sensorName);
                            RecordFlow.SaveFlowLog("GetCPUTemperature()--done");
                            // Example: with four CPU records and SDK readings of 60 and 62,
                            // records 2 and 3 also get 62.
                            double tmp = _aComputer.CPUs[0].Temperature;
                            for (int i = 0; i < _aComputer.CPUs.Length; i++)
                            {
                                if (i < tmpCPUTemp.Count)
                                {
                                    _aComputer.CPUs[i].Temperature = Math.Round(tmpCPUTemp[i][0], 2);
                                    tmp = _aComputer.CPUs[i].Temperature;
                                }
                                else
                                {
                                    _aComputer.CPUs[i].Temperature = tmp;
                                }
                            }
                            RecordFlow.SaveFlowLog("set CPU temp--done");
                        }
                    }
                    catch (Exception ex)
                    {
                        RecordFlow.SaveFlowLog("Update() error point 3");
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }

                    UpdateRAM(numCounts, listForNewStructure);

                    try
                    {
                        // Manufacturer names are fetched until a non-empty list arrives; slots
                        // beyond the list keep what they had.
                        if (_ramManufacturers == null || _ramManufacturers.Length == 0)
                        {
                            _ramManufacturers = _cpuid.GetSPDModulesManufacturer();
                            RecordFlow.SaveFlowLog("GetSPDModulesManufacturer()--done");
                        }

                        for (int j = 0; j < _aComputer.RAM.RamSlot.Length; j++)
                        {
                            if (j < _ramManufacturers.Length)
                                _aComputer.RAM.RamSlot[j].Manufacturer = _ramManufacturers[j];
                        }
                        RecordFlow.SaveFlowLog("set RAM manufacturer--done");
                    }
                    catch (Exception)
                    {
                        RecordFlow.SaveFlowLog("Update() error point 4");
                    }

                    // GPU records are rebuilt only when OHM reports a different GPU count than on
                    // the previous pass.
                    if (numCounts[(int)HardwareIndex.Gpu_Counts] != _previGPUcounts)
                        BuildGPU(numCounts);

                    UpdateGPU(numCounts, listForNewStructure);
                    RecordFlow.SaveFlowLog("UpdateGPU()--done");

                    if (_aComputer.GPUs.Length > 0)
                    {
                        List<string> tmpGPUNames = _aComputer.GPUs.Select(a => a.Name).ToList();
                        // For GPUs matched by the filter, the SDK temperature replaces the OHM
                        // one. A missing entry makes the GPU reuse the previous GPU's value, or 0
                        // when it is the first.
                        if (GPUFilter.IsFilterByCPUID(tmpGPUNames[0]))
                        {
                            List<double[]> tmpTemp = _cpuid.GetGPUData(sdkIndex, tmpGPUNames);
                            double lastTemperature = 0;
                            for (int i = 0; i < _aComputer.GPUs.Length; i++)
                            {
                                _aComputer.GPUs[i].Name = tmpGPUNames[i];

                                try
                                {
                                    _aComputer.GPUs[i].Temperature = Math.Round(tmpTemp[i][0], 2);
                                    lastTemperature = _aComputer.GPUs[i].Temperature;
                                }
                                catch (Exception)
                                {
                                    _aComputer.GPUs[i].Temperature = lastTemperature;
                                }
                            }
                        }
                    }

                    // The plausibility pass runs after both the CPU and GPU temperatures have been
                    // taken from the SDK.
                    CalculateReasonableTemperature();
                    RecordFlow.SaveFlowLog("CalculateTemp()--done");

                    // Stamped before the process rates are computed and before the top-apps worker
                    // starts, so the top-5 lists may still be filling after this time.
                    _aComputer.LastUpdateTime = DateTime.Now;
                    // Recording the count here lets the next pass detect a change in the number of
                    // GPUs.
                    _previGPUcounts = numCounts[(int)HardwareIndex.Gpu_Counts];

                    // The traced tallies come from RunNetProcess's handlers; if the session is not
                    // running, the lists stay empty and the rates stay at zero.
                    CheckProcessNetStatus();
                    RecordFlow.SaveFlowLog("CheckProcessNetStatus()--done");
                    CheckProcessDiskIO();
                    RecordFlow.SaveFlowLog("CheckProcessDiskIO()--done");

                    // Only one top-5 worker runs at a time. While it is alive, this pass ends here
                    // without starting another.
                    if (thrTop5 != null)
                    {
                        if (thrTop5.IsAlive)
                            return;
                    }

                    thrTop5 = new Thread(UpdateCPUAndRAM_Top5);
                    thrTop5.IsBackground = true;
                    // The first worker runs at normal priority so the lists fill quickly; later
                    // workers run at lowest priority.
                    if (!_firstRun)
                        thrTop5.Priority = ThreadPriority.Lowest;
                    else
                        _firstRun = false;
                    thrTop5.Start();
                    RecordFlow.SaveFlowLog("UpdateCPUAndRAM_Top5 start()--done");
                }
                catch (Exception ex)
                {
                    RecordFlow.SaveFlowLog("Update() error point total");
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Per-process rates are the bytes collected since the last pass, in KB, divided by 1.6.
            /// Counters are cleared only when a rate was positive, so the -1 seed of a new entry
            /// stays. The first pass reports zero totals.
            /// </summary>
            private void CheckProcessNetStatus()
            {
                try
                {
                    int totSpeedSend = 0, totSpeedRecv = 0;
                    lock (_pendingData)
                    {
                        foreach (var arg in _pendingData)
                        {
                            // Example: 16,384 bytes give 16 KB, and 16 / 1.6 gives a rate of 10.
                            // The cast truncates toward zero, so a -1 seed or any amount under
                            // 1,639 bytes gives 0, and such small amounts keep adding up into the
                            // next pass.
                            arg.RecvSpeed = (int)(arg.RecvSize / 1024.0 / 1.6);  //SND was not same as Win7's ,-_-!!
                            arg.SendSpeed = (int)(arg.SendSize / 1024.0 / 1.6);
                            arg.TotalSpeed = arg.RecvSpeed + arg.SendSpeed;
                            totSpeedSend += arg.SendSpeed;
                            totSpeedRecv += arg.RecvSpeed;

                            // On the first pass the entry's total and the machine totals are
                            // zeroed, while its per-direction speeds stay set and its counters are
                            // still cleared below.
                            if (_ifProcessNetStatusFirstRun)
                            {
                                arg.TotalSpeed = 0;
                                totSpeedSend = 0;
                                totSpeedRecv = 0;
                                _aComputer.NetStatus.Upload = 0;
                                _aComputer.NetStatus.Download = 0;
                            }

                            if (arg.RecvSpeed > 0)
                            {
                                arg.RecvSize = 0;
                            }

                            if (arg.SendSpeed > 0)
                            {
                                arg.SendSize = 0;
                            }
                        }

                        _aComputer.NetStatus.Upload = totSpeedSend < 0 ? 0 : totSpeedSend;
                        _aComputer.NetStatus.Download = totSpeedRecv < 0 ? 0 : totSpeedRecv;
                        _ifProcessNetStatusFirstRun = false;

                        // The GUI gets a new sorted list, built under the lock; its entries are
                        // the same objects the handlers keep updating.
                        _aComputer.NetStatus.NetUseOfCpuProcess = _pendingData.OrderByDescending(x => x.TotalSpeed).ToList();
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Same conversion as the network rates, applied to disk reads and writes. The first
            /// pass reports zero totals.
            /// </summary>
            public void CheckProcessDiskIO()
            {
                try
                {
                    lock (_pendingDiskData)
                    {
                        foreach (var arg in _pendingDiskData)
                        {
                            // Disk sizes are already in KB, so only the 1.6 divisor applies; for
                            // example 800 KB gives a rate of 500.
                            arg.ReadSpeed = arg.ReadSize;
                            arg.ReadSpeed = (int)(arg.ReadSpeed / 1.6);
                            arg.WriteSpeed = arg.WriteSize;
                            arg.WriteSpeed = (int)(arg.WriteSpeed / 1.6);
                            arg.TotalSizeSpeed = arg.ReadSpeed + arg.WriteSpeed;

                            // On the first pass only TotalSizeSpeed is zeroed.
                            if (_ifProcessDiskIOFirstRun)
                                arg.TotalSizeSpeed = 0;

                            if (arg.ReadSpeed > 0)
                            {
                                arg.ReadSize = 0;
                            }

                            if (arg.WriteSpeed > 0)
                            {
                                arg.WriteSize = 0;
                            }
                        }
                    }

                    _ifProcessDiskIOFirstRun = false;
                }
                catch { }
            }

            /// <summary>
            /// Starts a kernel trace session on a pool thread; Process() blocks there until the
            /// session ends. Event handlers run on that thread and add or remove list entries under
            /// the list's lock, which Update and the top-apps worker hold while they use the list.
            /// </summary>
            public void RunNetProcess()
            {
                try
                {
                    var kernelSessionTask = Task.Run(() =>
                    {
                        // Kernel sessions need administrator rights. A failure here faults the
                        // task, and the continuation below logs the inner exception.
                        using (s_kernelSession = new TraceEventSession(KernelTraceEventParser.KernelSessionName))
                        {
                            // TCP/IP, disk I/O, image load and process events are enabled, and the
                            // second argument requests no stack capture.
                            s_kernelSession.EnableKernelProvider(
                                KernelTraceEventParser.Keywords.NetworkTCPIP |
                                    KernelTraceEventParser.Keywords.DiskIO |
                                    KernelTraceEventParser.Keywords.ImageLoad |
                                    KernelTraceEventParser.Keywords.Process
                                ,
                                KernelTraceEventParser.Keywords.None);
                            s_kernelSession.Source.Kernel.TcpIpRecv += Kernel_TcpIpRecv;
                            s_kernelSession.Source.Kernel.TcpIpSend += Kernel_TcpIpSend;

                            s_kernelSession.Source.Kernel.DiskIORead += Kernel_DiskRead;
                            s_kernelSession.Source.Kernel.DiskIOWrite += Kernel_DiskWrite;
                            s_kernelSession.Source.Kernel.ProcessStop += Kernel_ProcessStop;
                            s_kernelSession.Source.Process();
                        }
                    });
                    // OnlyOnFaulted means nothing is logged when the task ends normally, once the
                    // session stops.
                    kernelSessionTask.ContinueWith(t => ErrorXMLProcess.ExceptionProcess(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Drops the ended process's entries, so a later process that gets the same ID starts
            /// with fresh tallies. The disk entry is always removed; the network entry only under
            /// the rule below.
            /// </summary>
            private void Kernel_ProcessStop(ProcessTraceData obj)
            {
                TcpDataReportArgs oldArg;
                DiskDataReportArgs oldDiskArg;

                try
                {
                    oldArg = _pendingData.Where(a => a.ProcessID == obj.ProcessID).FirstOrDefault();
                    oldDiskArg = _pendingDiskData.Where(a => a.ProcessID == obj.ProcessID).FirstOrDefault();

                    if (oldArg != null)
                    {
                        // Network entries are dropped on process end only while more than four
                        // are tracked.
                        if (_pendingData.Count > 4)
                        {
                            lock (_pendingData)
                                _pendingData.Remove(oldArg);
                        }
                    }

                    if (oldDiskArg != null)
                    {
                        lock (_pendingDiskData)
                            _pendingDiskData.Remove(oldDiskArg);
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Adds the event's byte count to the entry for its process ID, creating the entry the
            /// first time that process is seen.
            /// </summary>
            private void Kernel_TcpIpSend(TcpIpSendTraceData obj)
            {
                TcpDataReportArgs oldarg;
                TcpDataReportArgs arg;

                try
                {
                    oldarg = _pendingData.FirstOrDefault(a => a.ProcessID == obj.ProcessID);

                    if (oldarg != null)
                    {
                        // Sizes are summed in bytes; a new entry is seeded with the event's
                        // bytes and -1 on the other direction.
                        oldarg.SendSize += obj.size;
                        // TotalSendSize keeps growing, while SendSize is cleared by
                        // CheckProcessNetStatus after each nonzero rate.
                        oldarg.TotalSendSize += obj.size;
                    }
                    else
                    {
                        lock (_pendingData)
                        {
                            arg = new TcpDataReportArgs()
                            {
                                ImageName = obj.ProcessName,
                                ProcessID = obj.ProcessID,
                                SendSize = obj.size,
                                RecvSize = -1
                            };

                            _pendingData.Add(arg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Mirror of the send handler for received bytes; a new entry gets -1 as its send size.
            /// </summary>
            private void Kernel_TcpIpRecv(TcpIpTraceData obj)
            {
                TcpDataReportArgs oldarg;
                TcpDataReportArgs arg;

                try
                {
                    oldarg = _pendingData.FirstOrDefault(a => a.ProcessID == obj.ProcessID);

                    if (oldarg != null)
                    {
                        oldarg.RecvSize += obj.size;
                        oldarg.TotalRecvSize += obj.size;
                    }
                    else
                    {
                        lock (_pendingData)
                        {
                            arg = new TcpDataReportArgs()
                            {
                                ImageName = obj.ProcessName,
                                ProcessID = obj.ProcessID,
                                SendSize = -1,
                                RecvSize = obj.size
                            };
                            _pendingData.Add(arg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }
            }

            /// <summary>
            /// Adds the transfer size in whole KB, so each event's remainder below 1024 bytes is
            /// dropped; for example a 6,000-byte read adds 5.
            /// </summary>
            private void Kernel_DiskRead(DiskIOTraceData obj)
            {
                DiskDataReportArgs oldarg;
                DiskDataReportArgs arg;

                try
                {
                    oldarg = _pendingDiskData.FirstOrDefault(a => a.ProcessID == obj.ProcessID);

                    try
                    {
                        if (oldarg != null)
                        {
                            oldarg.ReadSize += obj.TransferSize / 1024;
                        }
                        else
                        {
                            lock (_pendingDiskData)
                            {
                                arg = new DiskDataReportArgs()
                                {
                                    ImageName = obj.ProcessName,
                                    ProcessID = obj.ProcessID,
                                    ReadSize = obj.TransferSize / 1024,
                                    WriteSize = -1
                                };

                                _pendingDiskData.Add(arg);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
                catch { }
            }

            /// <summary>
            /// Same as the read handler, for writes; a new entry starts with -1 as its read size.
            /// </summary>
            private void Kernel_DiskWrite(DiskIOTraceData obj)
            {
                DiskDataReportArgs oldarg;
                DiskDataReportArgs arg;

                try
                {
                    oldarg = _pendingDiskData.FirstOrDefault(a => a.ProcessID == obj.ProcessID);

                    try
                    {
                        if (oldarg != null)
                        {
                            oldarg.WriteSize += obj.TransferSize / 1024;
                        }
                        else
                        {
                            lock (_pendingDiskData)
                            {
                                arg = new DiskDataReportArgs()
                                {
                                    ImageName = obj.ProcessName,
                                    ProcessID = obj.ProcessID,
                                    ReadSize = -1,
                                    WriteSize = obj.TransferSize / 1024
                                };

                                _pendingDiskData.Add(arg);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
                catch { }
            }
        }
    }
}
