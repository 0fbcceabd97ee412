/*
 * Defines the serializable object graph that carries hardware readings, device settings and
 * per-process activity. MyComputer is the root: it holds arrays of CPU, GPU, HDD and Disk records,
 * single MainBoard, RAM and Network records, and arrays of fan-hub, cooler and LED-controller
 * records. Smaller holders such as Fan, Top5, Slot, HDDSmartData and the two EventArgs-derived
 * report types are reused inside the larger records. Every accessor stores or returns its value
 * with no check or conversion, so any range, unit or consistency rule belongs to the code that
 * fills the records. Counts and Names hold only constants and carry no instance state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CAMV2.Data
{
    /// <summary>
    /// HardwareStructure has no members of its own; it is the outer name under which all record
    /// types are nested, so other code refers to them as HardwareStructure.CPU,
    /// HardwareStructure.MyComputer and so on. Every nested class is also marked Serializable. A
    /// field-based serializer records the private field names, so renaming a field changes the
    /// stored form, and previously saved data would no longer line up with it.
    /// </summary>
    [Serializable]
    public class HardwareStructure
    {
        /// <summary>
        /// Snapshot that pairs byte counters with the time they were taken. Nothing here computes a
        /// rate, so a caller must subtract two records itself. For example, 5000 sent and then 7000
        /// sent two seconds later gives 1000 per second.
        /// </summary>
        [Serializable]
        public class ByteSentReceiveRecord
        {
            /// <summary>
            /// The counters are long, so totals past int.MaxValue (2,147,483,647) do not wrap.
            /// </summary>
            private long _bytesent;
            private long _bytereceive;
            /// <summary>
            /// DateTime is a value type and nothing here assigns it, so it reads DateTime.MinValue
            /// until a caller sets UpdateTime.
            /// </summary>
            private DateTime _updatetime;

            public long ByteSent
            {
                get { return _bytesent; }
                set { _bytesent = value; }
            }

            public long ByteReceive
            {
                get { return _bytereceive; }
                set { _bytereceive = value; }
            }

            public DateTime UpdateTime
            {
                get { return _updatetime; }
                set { _updatetime = value; }
            }
        }

        /// <summary>
        /// Name-value pair used as one entry of CPU.CPUtop5 and RAM.RAMtop5. The array length is
        /// whatever the caller allocates. Nothing here limits it to five entries or keeps them
        /// sorted by Value.
        /// </summary>
        [Serializable]
        public class Top5
        {
            private string _name;

            /// <summary>
            /// Value is a double, so a fractional figure such as 12.5 is kept exactly as given
            /// rather than rounded.
            /// </summary>
            private double _value;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public double Value
            {
                get { return _value; }
                set { _value = value; }
            }
        }

        /// <summary>
        /// Host network state: transfer figures, address strings and a per-process traffic list.
        /// Every field starts at zero or null. The accessors keep whatever they receive, including
        /// null or malformed address text.
        /// </summary>
        [Serializable]
        public class Network
        {
            /// <summary>
            /// Upload and Download are int, unlike the long totals in TcpDataReportArgs, so a
            /// figure above int.MaxValue cannot be stored here.
            /// </summary>
            private int _upload;

            private int _download;

            /// <summary>
            /// The list is stored by reference. Adding to the list returned by NetworkList changes
            /// this record directly, and so does any other holder of the same list.
            /// </summary>
            private List<string> _networklist;

            private string _subnetmask;

            private string _hostip;

            private string _hostname;

            private string _macaddress;

            private string _publicip;

            private string _osveersion;

            /// <summary>
            /// Holds one TcpDataReportArgs per process, so per-process traffic travels inside the
            /// Network record. It is null until assigned, so readers must check before enumerating.
            /// </summary>
            private List<TcpDataReportArgs> _netuseofcpuprocess;

            public int Upload
            {
                get { return _upload; }
                set { _upload = value; }
            }

            public int Download
            {
                get { return _download; }
                set { _download = value; }
            }

            public List<string> NetworkList
            {
                get { return _networklist; }
                set { _networklist = value; }
            }

            public string SubNetMask
            {
                get { return _subnetmask; }
                set { _subnetmask = value; }
            }

            public string HostIP
            {
                get { return _hostip; }
                set { _hostip = value; }
            }

            public string HostName
            {
                get { return _hostname; }
                set { _hostname = value; }
            }

            public string MacAddress
            {
                get { return _macaddress; }
                set { _macaddress = value; }
            }

            public string PublicIP
            {
                get { return _publicip; }
                set { _publicip = value; }
            }

            public string OsVersion
            {
                get { return _osveersion; }
                set { _osveersion = value; }
            }

            public List<TcpDataReportArgs> NetUseOfCpuProcess
            {
                get { return _netuseofcpuprocess; }
                set { _netuseofcpuprocess = value; }
            }
        }

        /// <summary>
        /// One volume: identity strings, capacity, transfer figures and the processes using it.
        /// TotalGB, AvailableGB and UsedSpace are independent fields and none is derived from the
        /// others here. A caller that changes one must update the rest to keep them consistent.
        /// </summary>
        [Serializable]
        public class Disk
        {
            private string _name;
            private string _format;
            private string _type;
            private double _totalgb;
            private double _availablegb;
            /// <summary>
            /// DiskRead and DiskWrite are int, while the per-process TotalSizeSpeed in
            /// DiskDataReportArgs is long, so a per-process figure can exceed what these two fields
            /// can hold.
            /// </summary>
            private int _diskread;
            private int _diskwrite;
            /// <summary>
            /// Backs StatusOK. A bool defaults to false, so a freshly built Disk reports not OK
            /// until a caller sets it.
            /// </summary>
            private bool _status;
            private double _usedspace;

            /// <summary>
            /// Per-process disk activity list, shared by reference through DiskProcess and null
            /// until assigned.
            /// </summary>
            private List<DiskDataReportArgs> _diskprocess;

            public string DiskName
            {
                get { return _name; }
                set { _name = value; }
            }
            /// <summary>
            /// The public name DiskFromat is what callers and bindings use; changing it breaks them
            /// even though the field stays _format.
            /// </summary>
            public string DiskFromat
            {
                get { return _format; }
                set { _format = value; }
            }

            public string DiskType
            {
                get { return _type; }
                set { _type = value; }
            }

            public double TotalGB
            {
                get { return _totalgb; }
                set { _totalgb = value; }
            }

            public double AvailableGB
            {
                get { return _availablegb; }
                set { _availablegb = value; }
            }

            public int DiskRead
            {
                get { return _diskread; }
                set { _diskread = value; }
            }

            public int DiskWrite
            {
                get { return _diskwrite; }
                set { _diskwrite = value; }
            }

            public bool StatusOK
            {
                get { return _status; }
                set { _status = value; }
            }

            public double UsedSpace
            {
                get { return _usedspace; }
                set { _usedspace = value; }
            }

            public List<DiskDataReportArgs> DiskProcess
            {
                get { return _diskprocess; }
                set { _diskprocess = value; }
            }
        }

        /// <summary>
        /// Per-process disk activity. It derives from EventArgs, so an instance can be passed
        /// directly as an event argument, and the same object can also be stored in
        /// Disk.DiskProcess. EventArgs is itself serializable, so the base class does not stop the
        /// record from being serialized.
        /// </summary>
        [Serializable]
        public class DiskDataReportArgs : EventArgs
        {
            private long _processid;

            private string _imagename;

            /// <summary>
            /// Sizes and speeds are int and are set independently; nothing here derives a speed
            /// from a size.
            /// </summary>
            private int _writesize;

            private int _readsize;

            private int _readspeed;

            private int _writespeed;

            /// <summary>
            /// TotalSizeSpeed is long while ReadSpeed and WriteSpeed are int, so a combined figure
            /// above int.MaxValue still fits. This class never adds the two speeds itself.
            /// </summary>
            private long _totalsizespeed;

            public long ProcessID
            {
                get { return _processid; }
                set { _processid = value; }
            }

            public string ImageName
            {
                get { return _imagename; }
                set { _imagename = value; }
            }

            public int WriteSize
            {
                get { return _writesize; }
                set { _writesize = value; }
            }

            public int ReadSize
            {
                get { return _readsize; }
                set { _readsize = value; }
            }

            public int ReadSpeed
            {
                get { return _readspeed; }
                set { _readspeed = value; }
            }

            public int WriteSpeed
            {
                get { return _writespeed; }
                set { _writespeed = value; }
            }

            public long TotalSizeSpeed
            {
                get { return _totalsizespeed; }
                set { _totalsizespeed = value; }
            }

        }

        /// <summary>
        /// Single fan reading. CPU, GPU, HDD and MainBoard each hold an array of these, so a fan is
        /// reached by index, for example MainBoard.Fans[1].Speed for the second entry.
        /// </summary>
        [Serializable]
        public class Fan
        {
            private double _speed;

            public double Speed
            {
                get { return _speed; }
                set { _speed = value; }
            }
        }

        /// <summary>
        /// Processor record. Live readings are doubles, descriptive specifications are strings, and
        /// fans and top consumers are arrays. Nothing ties Clock to MaxClock or keeps Load within a
        /// range; both hold whatever the caller wrote.
        /// </summary>
        [Serializable]
        public class CPU
        {

            private string _name;

            private double _clock;

            private double _temperature;

            private double _load;

            private double _maxclock;

            /// <summary>
            /// CoreCount is a plain int and is not checked against any array length here.
            /// </summary>
            private int _corecount;

            private double _power_package;

            /// <summary>
            /// Fan array, null until assigned. Readers must check it before indexing, and an index
            /// past its end throws IndexOutOfRangeException.
            /// </summary>
            private Fan[] _fans;

            /// <summary>
            /// Top consumer entries, filled by the caller; see Top5 for the lack of ordering or
            /// length rules.
            /// </summary>
            private Top5[] _cputop5;

            /// <summary>
            /// CodeName through BaseClock are kept as text, so comparing or averaging them needs
            /// parsing first, and any unit text stays inside the string.
            /// </summary>
            private string _codename;

            private string _thermaldesignpower;

            private string _package;

            private string _manufacturingprocess;

            private string _corevoltage;

            private string _busspeed;

            private string _multiplier;

            private string _baseclock;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public double Clock
            {
                get { return _clock; }
                set { _clock = value; }
            }

            public double Temperature
            {
                get { return _temperature; }
                set { _temperature = value; }
            }

            public double Load
            {
                get { return _load; }
                set { _load = value; }
            }

            public double MaxClock
            {
                get { return _maxclock; }
                set { _maxclock = value; }
            }

            public int CoreCount
            {
                get { return _corecount; }
                set { _corecount = value; }
            }

            public double Power_Package
            {
                get { return _power_package; }
                set { _power_package = value; }
            }

            public Fan[] Fans
            {
                get { return _fans; }
                set { _fans = value; }
            }

            public Top5[] CPUtop5
            {
                get { return _cputop5; }
                set { _cputop5 = value; }
            }

            public string CodeName
            {
                get { return _codename; }
                set { _codename = value; }
            }

            public string ThermalDesignPower
            {
                get { return _thermaldesignpower; }
                set { _thermaldesignpower = value; }
            }

            public string Package
            {
                get { return _package; }
                set { _package = value; }
            }

            public string ManufacturingProcess
            {
                get { return _manufacturingprocess; }
                set { _manufacturingprocess = value; }
            }

            public string CoreVoltage
            {
                get { return _corevoltage; }
                set { _corevoltage = value; }
            }

            public string BusSpeed
            {
                get { return _busspeed; }
                set { _busspeed = value; }
            }

            public string Multiplier
            {
                get { return _multiplier; }
                set { _multiplier = value; }
            }

            public string BaseClock
            {
                get { return _baseclock; }
                set { _baseclock = value; }
            }
        }

        /// <summary>
        /// Per-process network traffic. Like DiskDataReportArgs, it derives from EventArgs so it
        /// can be raised with an event and also kept in Network.NetUseOfCpuProcess. Interval sizes
        /// and speeds are int, running totals are long, and two further int fields sit beside the
        /// speeds.
        /// </summary>
        [Serializable]
        public class TcpDataReportArgs : EventArgs
        {
            private long _processid;

            private string _imagename;

            private int _recvsize;

            private int _sendsize;

            /// <summary>
            /// Totals are long so a running sum can pass int.MaxValue without wrapping. Adding an
            /// int RecvSize to TotalRecvSize widens it to long first.
            /// </summary>
            private long _totalrecvsize;

            private long _totalsendsize;

            /// <summary>
            /// Backs PriviRecvData, a plain stored int. Nothing in this class reads it to produce
            /// RecvSpeed, so any relation between the two is kept by the code that fills the
            /// record.
            /// </summary>
            private int _priviousrecvdata;

            private int _priviussenddata;

            /// <summary>
            /// RecvSpeed, SendSpeed and TotalSpeed are set independently. TotalSpeed is not the sum
            /// of the other two unless a caller makes it so.
            /// </summary>
            private int _recvspeed;

            private int _sendspeed;

            private int _speed;

            public long ProcessID
            {
                get { return _processid; }
                set { _processid = value; }
            }

            public string ImageName
            {
                get { return _imagename; }
                set { _imagename = value; }
            }

            public int RecvSize
            {
                get { return _recvsize; }
                set { _recvsize = value; }
            }

            public int SendSize
            {
                get { return _sendsize; }
                set { _sendsize = value; }
            }

            public long TotalRecvSize
            {
                get { return _totalrecvsize; }
                set { _totalrecvsize = value; }
            }

            public long TotalSendSize
            {
                get { return _totalsendsize; }
                set { _totalsendsize = value; }
            }

            public int PriviRecvData
            {
                get { return _priviousrecvdata; }
                set
                {
                    _priviousrecvdata = value;
                }
            }

            public int PriviSendData
            {
                get { return _priviussenddata; }
                set
                {
                    _priviussenddata = value;
                }
            }

            public int RecvSpeed
            {
                get { return _recvspeed; }
                set { _recvspeed = value; }
            }

            public int SendSpeed
            {
                get { return _sendspeed; }
                set { _sendspeed = value; }
            }

            public int TotalSpeed
            {
                get { return _speed; }
                set { _speed = value; }
            }

        }

        /// <summary>
        /// Graphics adapter record, the widest in the graph, holding live clocks and loads, fan
        /// data and board specifications. All numbers are plain fields. Nothing here ties
        /// MaxCoreClock or BooseCoreClock to CoreClock, and nothing keeps a load within any range.
        /// </summary>
        [Serializable]
        public class GPU
        {

            private string _name;

            private string _referencename;

            private double _temperature;

            private double _coreclock;

            private double _memoryclock;

            private double _shaderclock;

            private double _coreload;

            private double _memoryload;

            private double _videoengineload;

            private double _memorycontrolload;

            /// <summary>
            /// Exposed as GpuFan rather than Fans as in CPU, HDD and MainBoard. Code walking fans
            /// across device types must use this name for GPU records.
            /// </summary>
            private Fan[] _fans;

            private double _fancontrol;

            private string _gpuappname;

            /// <summary>
            /// Backs IsNvidia. It is false by default, so a GPU record whose flag is never set
            /// reads as false.
            /// </summary>
            private bool _isnvidia;

            private double _booseclock;

            private double _maxcoreclock;

            private double _maxmemoryclock;

            /// <summary>
            /// Memory size and bandwidth are doubles, while Shaders, TDP and BusWidth are int, so
            /// fractional values survive only in the double fields.
            /// </summary>
            private double _memorysize;

            private double _memorybandwidth;

            private string _biosversion;

            private string _driverversion;

            private int _shaders;

            private string _manufacturer;

            private double _pixelrate;

            private double _texturerate;

            private string _memorytype;

            private int _tdp;

            private string _technology;

            private int _buswidth;

            private string _codename;

            /// <summary>
            /// One flag per record. The record does not say which other entries of MyComputer.GPUs
            /// it is paired with.
            /// </summary>
            private bool _sli_crossfire;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public string ReferenceName
            {
                get { return _referencename; }
                set { _referencename = value; }
            }

            public double Temperature
            {
                get { return _temperature; }
                set { _temperature = value; }
            }

            public double CoreClock
            {
                get { return _coreclock; }
                set { _coreclock = value; }
            }

            public double MemoryClock
            {
                get { return _memoryclock; }
                set { _memoryclock = value; }
            }

            public double ShaderClock
            {
                get { return _shaderclock; }
                set { _shaderclock = value; }
            }

            public double CoreLoad
            {
                get { return _coreload; }
                set { _coreload = value; }
            }

            public double MemoryLoad
            {
                get { return _memoryload; }
                set { _memoryload = value; }
            }

            public double VideoEngineLoad
            {
                get { return _videoengineload; }
                set { _videoengineload = value; }
            }

            public double MemoryControlLoad
            {
                get { return _memorycontrolload; }
                set { _memorycontrolload = value; }
            }

            public Fan[] GpuFan
            {
                get { return _fans; }
                set { _fans = value; }
            }

            public double FanControl
            {
                get { return _fancontrol; }
                set { _fancontrol = value; }
            }

            public string GpuAppName
            {
                get { return _gpuappname; }
                set { _gpuappname = value; }
            }

            public bool IsNvidia
            {
                get { return _isnvidia; }
                set { _isnvidia = value; }
            }

            public double BooseCoreClock
            {
                get { return _booseclock; }
                set { _booseclock = value; }
            }

            public double MaxCoreClock
            {
                get { return _maxcoreclock; }
                set { _maxcoreclock = value; }
            }

            public double MaxMemoryCock
            {
                get { return _maxmemoryclock; }
                set { _maxmemoryclock = value; }
            }

            public double MemorySize
            {
                get { return _memorysize; }
                set { _memorysize = value; }
            }

            public double MemoryBandwidth
            {
                get { return _memorybandwidth; }
                set { _memorybandwidth = value; }
            }

            public string BiosVersion
            {
                get { return _biosversion; }
                set { _biosversion = value; }
            }

            public string DriverVersion
            {
                get { return _driverversion; }
                set { _driverversion = value; }
            }

            public int Shaders
            {
                get { return _shaders; }
                set { _shaders = value; }
            }

            public string Manufacturer
            {
                get { return _manufacturer; }
                set { _manufacturer = value; }
            }

            public double PixelRate
            {
                get { return _pixelrate; }
                set { _pixelrate = value; }
            }

            public double TextureRate
            {
                get { return _texturerate; }
                set { _texturerate = value; }
            }

            public string MemoryType
            {
                get { return _memorytype; }
                set { _memorytype = value; }
            }

            public int TDP
            {
                get { return _tdp; }
                set { _tdp = value; }
            }

            public string Technology
            {
                get { return _technology; }
                set { _technology = value; }
            }

            public int BusWidth
            {
                get { return _buswidth; }
                set { _buswidth = value; }
            }

            public string CodeName
            {
                get { return _codename; }
                set { _codename = value; }
            }

            public bool SLI_CrossFire
            {
                get { return _sli_crossfire; }
                set { _sli_crossfire = value; }
            }
        }

        /// <summary>
        /// One attribute row stored in HDD.SmartData. Every field is a string, including Value,
        /// Worst and Thres, so they must be parsed before comparing. As text, "100" sorts before
        /// "36" because '1' is less than '3', which reverses the numeric order.
        /// </summary>
        [Serializable]
        public class HDDSmartData
        {
            private string _description;
            private string _firmware;
            /// <summary>
            /// ID is text too, so "9" and "09" are different keys if a caller looks rows up by it.
            /// </summary>
            private string _id;
            private string _physical;
            private string _rawvalue;
            private string _thres;
            private string _value;
            private string _worst;

            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }

            public string Firmware
            {
                get { return _firmware; }
                set { _firmware = value; }
            }

            public string ID
            {
                get { return _id; }
                set { _id = value; }
            }

            public string Physical
            {
                get { return _physical; }
                set { _physical = value; }
            }

            public string RawValue
            {
                get { return _rawvalue; }
                set { _rawvalue = value; }
            }

            public string Thres
            {
                get { return _thres; }
                set { _thres = value; }
            }

            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string Worst
            {
                get { return _worst; }
                set { _worst = value; }
            }
        }

        /// <summary>
        /// Physical drive record. FreeVolume and TotalSpace are ulong, so they cannot go negative
        /// and reach beyond long's range. UsedSpace is a separate double that is not recomputed
        /// from them here.
        /// </summary>
        [Serializable]
        public class HDD
        {
            private string _name;

            private double _temperature;

            private Fan[] _fans;

            private double _usedspace;

            /// <summary>
            /// Subtracting the two ulong values wraps to a huge number instead of going negative if
            /// FreeVolume exceeds TotalSpace in unchecked arithmetic.
            /// </summary>
            private ulong _freevolume;

            private ulong _totalspace;

            /// <summary>
            /// Drives and SmartData are arrays stored by reference and are null until assigned.
            /// </summary>
            private string[] _drives;

            private HDDSmartData[] _smartdata;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public double Temperature
            {
                get { return _temperature; }
                set { _temperature = value; }
            }

            public Fan[] Fans
            {
                get { return _fans; }
                set { _fans = value; }
            }

            public double UsedSpace
            {
                get { return _usedspace; }
                set { _usedspace = value; }
            }

            public ulong FreeVolume
            {
                get { return _freevolume; }
                set { _freevolume = value; }
            }

            public ulong TotalSpace
            {
                get { return _totalspace; }
                set { _totalspace = value; }
            }

            public string[] Drives
            {
                get { return _drives; }
                set { _drives = value; }
            }

            public HDDSmartData[] SmartData
            {
                get { return _smartdata; }
                set { _smartdata = value; }
            }
        }

        /// <summary>
        /// Motherboard record, held once by MyComputer rather than in an array. Voltages are kept
        /// as two separate string arrays, VoltageName and VoltageValue. Nothing here ties their
        /// lengths or order together, so a caller pairing them by index must keep both in step.
        /// </summary>
        [Serializable]
        public class MainBoard
        {
            private string _name;

            private Fan[] _fans;

            /// <summary>
            /// VBat is a single double; the board's other readings are in arrays.
            /// </summary>
            private double _vbat;

            /// <summary>
            /// Temperature is an array here, unlike the single double in CPU, GPU and HDD, so one
            /// board can carry several readings by index.
            /// </summary>
            private double[] _temperature;

            private string _chipset;

            private string _southbridge;

            private string[] _voltagename;

            private string[] _voltagevalue;

            private string _biosvendor;

            private string _biosversion;

            /// <summary>
            /// The BIOS date is stored as text, not as a DateTime, in whatever form the caller
            /// supplies, so sorting by it is textual.
            /// </summary>
            private string _biosdate;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public Fan[] Fans
            {
                get { return _fans; }
                set { _fans = value; }
            }

            public double VBat
            {
                get { return _vbat; }
                set { _vbat = value; }
            }

            public double[] Temperature
            {
                get { return _temperature; }
                set { _temperature = value; }
            }

            public string ChipSet
            {
                get { return _chipset; }
                set { _chipset = value; }
            }

            public string SouthBridge
            {
                get { return _southbridge; }
                set { _southbridge = value; }
            }

            public string[] VoltageName
            {
                get { return _voltagename; }
                set { _voltagename = value; }
            }

            public string[] VoltageValue
            {
                get { return _voltagevalue; }
                set { _voltagevalue = value; }
            }

            public string BIOSVendor
            {
                get { return _biosvendor; }
                set { _biosvendor = value; }
            }

            public string BIOSVersion
            {
                get { return _biosversion; }
                set { _biosversion = value; }
            }

            public string BIOSDate
            {
                get { return _biosdate; }
                set { _biosdate = value; }
            }
        }


        /// <summary>
        /// One memory module, used as an entry of RAM.RamSlot. Capacity is a long and VDD is a
        /// float, the only float field in the file, so assigning a double to it needs an explicit
        /// cast.
        /// </summary>
        [Serializable]
        public class Slot
        {
            private string _manufacturer;

            private string _channel;

            private string _type;

            private long _capacity;

            private float _vdd;

            public string Manufacturer
            {
                get { return _manufacturer; }
                set { _manufacturer = value; }
            }

            public string Channel
            {
                get { return _channel; }
                set { _channel = value; }
            }

            public string Type
            {
                get { return _type; }
                set { _type = value; }
            }

            public long Capacity
            {
                get { return _capacity; }
                set { _capacity = value; }
            }

            public float VDD
            {
                get { return _vdd; }
                set { _vdd = value; }
            }
        }

        /// <summary>
        /// Memory record, held once by MyComputer. Load, UsedMemory and AvailableMemory are stored
        /// independently and none is derived from the others here. The timing values are strings.
        /// </summary>
        [Serializable]
        public class RAM
        {
            private double _load;

            private double _usedmemory;

            private double _availablememory;

            /// <summary>
            /// Slot array whose length is whatever the caller allocates. Null until assigned, so
            /// readers must check before looping.
            /// </summary>
            private Slot[] _ramslot;

            /// <summary>
            /// Top consumer entries; same rules as CPU.CPUtop5.
            /// </summary>
            private Top5[] _ramtop5;

            private string _castimingslatency;

            private string _rastocasdelay;

            private string _rasprecharge;

            private string _tras;

            private string _frequency;

            public double Load
            {
                get { return _load; }
                set { _load = value; }
            }

            public double UsedMemory
            {
                get { return _usedmemory; }
                set { _usedmemory = value; }
            }

            public double AvailableMemory
            {
                get { return _availablememory; }
                set { _availablememory = value; }
            }

            public Slot[] RamSlot
            {
                get { return _ramslot; }
                set { _ramslot = value; }
            }

            public Top5[] RAMtop5
            {
                get { return _ramtop5; }
                set { _ramtop5 = value; }
            }

            /// <summary>
            /// The timing values are text, so any numeric comparison between them needs parsing
            /// first.
            /// </summary>
            public string CASLatency
            {
                get { return _castimingslatency; }
                set { _castimingslatency = value; }
            }

            public string RASToCASDelay
            {
                get { return _rastocasdelay; }
                set { _rastocasdelay = value; }
            }

            public string RASPrecharge
            {
                get { return _rasprecharge; }
                set { _rasprecharge = value; }
            }

            public string TRAS
            {
                get { return _tras; }
                set { _tras = value; }
            }

            public string Frequency
            {
                get { return _frequency; }
                set { _frequency = value; }
            }

        }

        /// <summary>
        /// Holds only const ints, so there is no instance state and the Serializable mark adds
        /// nothing to stored data. A const value is copied into each caller when that caller is
        /// compiled, so changing a number here reaches other assemblies only after they are
        /// rebuilt.
        /// </summary>
        [Serializable]
        public class Counts
        {
            // 总数
            public const int HDDcount = 15;
            public const int GPUcount = 10;
            public const int CPUcount = 5;
            public const int TempratureOfMBcount = 1;
            public const int FanOfMBcount = 2;
            public const int CPUcoreCount = 6;
            public const int GPUfanCount = 11;
            public const int FanOfHDDcount = 16;
        }

        [Serializable]
        public class Names
        {
            /// <summary>
            /// String constants, subject to the same rebuild rule as Counts. Ordinary string
            /// equality is case-sensitive, so "gpu core" would not equal GPUCore.
            /// </summary>
            public const string Mainboard = "Mainboard";
            public const string GpuNvidia = "GpuNvidia";
            public const string GpuAti = "GpuAti";
            /// <summary>
            /// Several values contain spaces, such as "GPU Core" and "GPU Memory Controller", and
            /// matching code must keep those spaces exactly.
            /// </summary>
            public const string GPUCore = "GPU Core";
            public const string GPUMemory = "GPU Memory";
            public const string GPUMemoryController = "GPU Memory Controller";
            public const string GPUShader = "GPU Shader";
            public const string GPUVideoEngine = "GPU Video Engine";
            /// <summary>
            /// "GPU" is a prefix of GPUCore, GPUMemory, GPUfan and other values here, so a
            /// StartsWith or Contains test for it also matches those. Likewise "Fan" is contained
            /// in "GPU Fan".
            /// </summary>
            public const string GPU = "GPU";
            public const string GPUfan = "GPU Fan";
            public const string Control = "Control";
            public const string CPU = "CPU";
            public const string HDD = "HDD";
            public const string Load = "Load";
            public const string Temperature = "Temperature";
            public const string Fan = "Fan";
            public const string Clock = "Clock";
            public const string Power = "Power";
            public const string RAM = "RAM";
            public const string Data = "Data";
            public const string Voltage = "Voltage";

        }
        /// <summary>
        /// One fan hub. Per-channel arrays are indexed by channel; the fan notification arrays
        /// cover the six fan channels.
        /// </summary>
        [Serializable]
        public class GridPlus
        {
            /// <summary>
            /// Every member is an auto-property. Arrays are null until assigned and shared by
            /// reference, and nothing here checks that the per-channel arrays have equal lengths.
            /// The backing field of an auto-property follows the property name, so renaming a
            /// property changes the serialized form.
            /// </summary>
            public int[] RPM { get; set; }
            public double[] ChannelDCVoltage { get; set; }
            public double[] DCAmpere { get; set; }
            public double[] Watt { get; set; }
            public bool[] IsChannelConnected { get; set; }

            /// <summary>
            /// Requested speed per channel; -1 until a speed is requested.
            /// </summary>
            public int[] SetFanSpeedPercentOfChannel { get; set; }

            /// <summary>
            /// Speed last written per channel, compared with the requested one to write only on
            /// change.
            /// </summary>
            public int[] PreviSetFanSpeedPercentOfChannel { get; set; }
            /// <summary>
            /// Single int kept beside the per-channel request array; nothing here keeps the two in
            /// step.
            /// </summary>
            public int SetFanSpeedPercent { get; set; }

            /// <summary>
            /// Each notification flag sits beside its limits. Nothing here checks that
            /// VoltageNotifyLowerLimit is below VoltageNotifyUpperLimit, or that any limit is
            /// positive.
            /// </summary>
            public bool WattNotification { get; set; }
            public double WattNotifyUpperLimit { get; set; }
            public bool VoltageNotification { get; set; }
            public double VoltageNotifyLowerLimit { get; set; }
            public double VoltageNotifyUpperLimit { get; set; }
            public bool[] ChannelFanNotification { get; set; }
            /// <summary>
            /// An int array read alongside ChannelFanNotification. A caller indexing both by
            /// channel must keep their lengths matched, or the shorter one throws
            /// IndexOutOfRangeException.
            /// </summary>
            public int[] RpmNotifyLowerLimit { get; set; }
        }

        /// <summary>
        /// One liquid cooler. The packages are the byte frames written to the device; ReadBytes
        /// is the last frame read from it. Readings are -1 until read.
        /// </summary>
        [Serializable]
        public class Kraken
        {
            public string Name { get; set; }
            /// <summary>
            /// An IntPtr is serialized as its numeric value only, so nothing it points to is
            /// carried along with a stored record.
            /// </summary>
            public IntPtr DynamicID { get; set; }
            /// <summary>
            /// The frames are stored by reference, so editing the array returned by a getter
            /// changes the stored frame itself.
            /// </summary>
            public byte[] RunTimePackage { get; set; }
            public byte[] OverrideFanPackage { get; set; }
            public byte[] OverridePumpPackage { get; set; }
            public byte[] ProfilePackageFanRPM { get; set; }
            public byte[] ReadBytes { get; set; }

            /// <summary>
            /// WaterTemperature is a double and the speeds are int, so a fractional speed is not
            /// representable here.
            /// </summary>
            public double WaterTemperature { get; set; }
            public int FanSpeed { get; set; }
            public int PumpSpeed { get; set; }
            /// <summary>
            /// ChosenModeIndex is a plain int with no bounds check; whatever list it indexes must
            /// validate it.
            /// </summary>
            public int ChosenModeIndex { get; set; }
            /// <summary>
            /// SetSpeedPercent is a string, unlike the int percentages in GridPlus, so it must be
            /// parsed before any arithmetic. Parsing fails on null or non-numeric text.
            /// </summary>
            public string SetSpeedPercent { get; set; }
            public bool IfRainbowColor { get; set; }

            /// <summary>
            /// The water temperature check uses an upper limit, while the pump and fan checks use
            /// lower limits. Each flag is independent of its limit value.
            /// </summary>
            public bool WaterTempNotification { get; set; }
            public double WaterTempNotifyUpperLimit { get; set; }
            public bool PumpNotification { get; set; }
            public int PumpRpmNotifyLowerLimit { get; set; }
            public bool FanNotification { get; set; }
            public int FanRpmNotifyLowerLimit { get; set; }
        }

        /// <summary>
        /// One LED controller.
        /// </summary>
        [Serializable]
        public class HuePlus
        {
            /// <summary>
            /// Number of LED stripes on each channel.
            /// </summary>
            public byte[] StripeCountsInChannel { get; set; }
        }

        // MyComputer
        [Serializable]
        public class MyComputer
        {
            /// <summary>
            /// Root of the graph. CPUs, GPUs, HDDs and Disks are arrays, while MainBoard, RAM and
            /// NetStatus are single records. Every reference starts null, so a consumer must check
            /// each before use.
            /// </summary>
            private CPU[] _cpus;

            private GPU[] _gpus;

            private HDD[] _hdds;

            /// <summary>
            /// Backs the MainBoard property and holds a single record, not an array.
            /// </summary>
            private MainBoard _motherboards;

            private RAM _rams;

            private Disk[] _disks;

            /// <summary>
            /// Backs NetStatus; the property name differs from the type name Network.
            /// </summary>
            private Network _network;

            /// <summary>
            /// Count of notifications as an int, paired with an update time stored as a string in
            /// whatever format the caller chose. Neither is reset or parsed here.
            /// </summary>
            private int _newnotificationcounts;

            private string _notificationupdatetime;

            /// <summary>
            /// ProductCountsChanged and IsProductHotPlug are plain values that this class never
            /// clears. Whoever reads them decides when to reset them.
            /// </summary>
            private int _productcountschanged;

            private bool _isproducthotplug;

            /// <summary>
            /// Device arrays for fan hubs, coolers and LED controllers, one entry per device. They
            /// are null until assigned and shared by reference through the properties.
            /// </summary>
            private GridPlus[] _gridfanhub;

            private Kraken[] _krakencooler;

            private HuePlus[] _hueplusled;

            /// <summary>
            /// Reads DateTime.MinValue until first set, which lets a reader tell a snapshot that
            /// was never filled from one that was.
            /// </summary>
            private DateTime _lastupdatetime;

            private string _regionname;

            /// <summary>
            /// These properties list the setter before the getter; the order has no effect on
            /// behaviour.
            /// </summary>
            public CPU[] CPUs
            {
                set { _cpus = value; }
                get { return _cpus; }
            }

            public GPU[] GPUs
            {
                set { _gpus = value; }
                get { return _gpus; }
            }

            public HDD[] HDDs
            {
                set { _hdds = value; }
                get { return _hdds; }
            }

            public MainBoard MainBoard
            {
                set { _motherboards = value; }
                get { return _motherboards; }
            }

            public RAM RAM
            {
                set { _rams = value; }
                get { return _rams; }
            }

            public Disk[] Disks
            {
                set { _disks = value; }
                get { return _disks; }
            }

            public Network NetStatus
            {
                set { _network = value; }
                get { return _network; }
            }

            // Property

            public int NewNotificationCounts
            {
                set { _newnotificationcounts = value; }
                get { return _newnotificationcounts; }
            }

            public string NotificationUpdateTime
            {
                set { _notificationupdatetime = value; }
                get { return _notificationupdatetime; }
            }

            public int ProductCountsChanged
            {
                set { _productcountschanged = value; }
                get { return _productcountschanged; }
            }
            public bool IsProductHotPlug
            {
                set { _isproducthotplug = value; }
                get { return _isproducthotplug; }
            }

            public GridPlus[] GridFanHub
            {
                set { _gridfanhub = value; }
                get { return _gridfanhub; }
            }

            public Kraken[] KrakenCooler
            {
                set { _krakencooler = value; }
                get { return _krakencooler; }
            }

            public HuePlus[] HuePlusLed
            {
                set { _hueplusled = value; }
                get { return _hueplusled; }
            }

            public DateTime LastUpdateTime
            {
                set { _lastupdatetime = value; }
                get { return _lastupdatetime; }
            }

            public string RegionName
            {
                set { _regionname = value; }
                get { return _regionname; }
            }
        }
    }
}
