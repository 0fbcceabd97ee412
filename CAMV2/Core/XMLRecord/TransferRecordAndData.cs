/*
 * Converts between the live hardware snapshot (MyComputer) and the serializable record
 * (GraphXMLStructure) in both directions, and copies one snapshot into another.
 * TransferDataToGraphRecord stamps the record with the local time and fills NowTime section by
 * section from the snapshot, rounding numbers and turning GPU figures into strings.
 * TransferGraphRecordToData does the reverse, rebuilding a fresh MyComputer and replacing empty
 * strings with -1 or "N/A". In both directions the steps run in a fixed order, because later steps
 * index into arrays and objects that earlier steps create, such as CPUs[0], Disks[0], RAM and
 * NowTime.Others. Most steps catch their own exceptions, so a failure leaves that section partly
 * filled and the remaining steps still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static CAMV2.Data.HardwareStructure;
using CAMV2.Core.XMLRecord;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// Stateless helper: every member is static and works only on the objects passed in, so calls
    /// from different threads share nothing here except those arguments.
    /// </summary>
    public class TransferRecordAndData
    {

        /// <summary>
        /// Replaces whatever the caller's reference held with a new MyComputer, so any object the
        /// caller kept before the call is left untouched. RegionName is read outside any try block,
        /// so a record without NowTime or Others throws to the caller before any builder runs. The
        /// builders must run in this order: BuildAndSetTop5Data writes into CPUs[0], RAM and
        /// Disks[0], which the CPU, RAM and disk builders create first.
        /// </summary>
        public static void TransferGraphRecordToData(GraphXMLStructure _aNode, ref MyComputer data)
        {

            data = new MyComputer();
            data.RegionName = _aNode.NowTime.Others.RegionName;
            BuildAndSetDateTime(ref data, _aNode);
            BuildAndSetCpuData(ref data, _aNode);
            BuildAndSetGpuData(ref data, _aNode);
            BuildAndSetMainBoardData(ref data, _aNode);
            BuildAndSetRamData(ref data, _aNode);
            BuildAndSetHddDiskData(ref data, _aNode);
            BuildAndSetTop5Data(ref data, _aNode);
        }

        /// <summary>
        /// Builds LastUpdateTime from the six stored parts. If a part is out of range, for example
        /// Month 13 or Day 31 in April, the DateTime constructor throws and the catch leaves
        /// LastUpdateTime at the value a new MyComputer holds.
        /// </summary>
        private static void BuildAndSetDateTime(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                data.LastUpdateTime = new DateTime(_aNode.NowTime.Year, _aNode.NowTime.Month, _aNode.NowTime.Day, _aNode.NowTime.Hour, _aNode.NowTime.Minute, _aNode.NowTime.Second);
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// Rebuilds one CPU entry per stored Cpu. Any exception stops the loop, and entries after
        /// the failing one stay null while the outer build continues with the GPU step.
        /// </summary>
        private static void BuildAndSetCpuData(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                data.CPUs = new CPU[_aNode.NowTime.Cpus.Length];

                for (int i = 0; i < _aNode.NowTime.Cpus.Length; i++)
                {
                    data.CPUs[i] = new CPU();
                    data.CPUs[i].Name = _aNode.NowTime.Cpus[i].Name;
                    data.CPUs[i].Temperature = _aNode.NowTime.Cpus[i].Temperature;
                    data.CPUs[i].Load = _aNode.NowTime.Cpus[i].Load;
                    // CoreCount is the number of stored Cpu entries, not a per-CPU figure: a
                    // record with four Cpu entries gives every entry CoreCount 4.
                    data.CPUs[i].CoreCount = _aNode.NowTime.Cpus.Length;
                    // MaxClock comes from the single shared Others value, so every entry gets the
                    // same number.
                    data.CPUs[i].MaxClock = _aNode.NowTime.Others.CpuMaxClock;
                    data.CPUs[i].BaseClock = _aNode.NowTime.Cpus[i].BaseClock;
                    // Each CPU gets new Fan objects, but the speeds all come from the first stored
                    // Cpu's fan list. With fan speeds 900 and 1200 on Cpus[0], every rebuilt CPU
                    // reads back fans of 900 and 1200.
                    data.CPUs[i].Fans = new Fan[_aNode.NowTime.Cpus[0].Fans.Length];
                    
                    for (int j = 0; j < _aNode.NowTime.Cpus[0].Fans.Length; j++)
                    {
                        data.CPUs[i].Fans[j] = new Fan();
                        data.CPUs[i].Fans[j].Speed = _aNode.NowTime.Cpus[0].Fans[j];
                    }
                }

                // The descriptive strings live only on the first entry, matching
                // SetOtherDataValue, which reads them from CPUs[0]. The guard skips this when the
                // record has no Cpu entries, so an empty record yields an empty CPUs array instead
                // of an index error.
                if (_aNode.NowTime.Cpus.Length > 0)
                {
                    // A null string in the record becomes the text "-1" here, while the GPU and
                    // RAM builders use "N/A" for missing text.
                    data.CPUs[0].BusSpeed = _aNode.NowTime.Others.CpuBusSpeed == null ? "-1" : _aNode.NowTime.Others.CpuBusSpeed;
                    data.CPUs[0].CodeName = _aNode.NowTime.Others.CpuCodeName == null ? "-1" : _aNode.NowTime.Others.CpuCodeName;
                    data.CPUs[0].CoreVoltage = _aNode.NowTime.Others.CpuCoreVoltage == null ? "-1" : _aNode.NowTime.Others.CpuCoreVoltage;
                    data.CPUs[0].ManufacturingProcess = _aNode.NowTime.Others.CpuManufacturingProcess == null ? "-1" : _aNode.NowTime.Others.CpuManufacturingProcess;
                    data.CPUs[0].Package = _aNode.NowTime.Others.CpuPackage == null ? "-1" : _aNode.NowTime.Others.CpuPackage;
                    data.CPUs[0].ThermalDesignPower = _aNode.NowTime.Others.CpuThermalDesignPower == null ? "-1" : _aNode.NowTime.Others.CpuThermalDesignPower;
                    data.CPUs[0].Multiplier = _aNode.NowTime.Others.Multiplier == null ? "-1" : _aNode.NowTime.Others.Multiplier;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// When the record holds no Gpus array, data.GPUs is not assigned and keeps whatever a new
        /// MyComputer holds; later steps test GPUs for null before using it.
        /// </summary>
        private static void BuildAndSetGpuData(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                if (_aNode.NowTime.Gpus != null)
                {
                    data.GPUs = new GPU[_aNode.NowTime.Gpus.Length];

                    for (int i = 0; i < _aNode.NowTime.Gpus.Length; i++)
                    {
                        data.GPUs[i] = new GPU();
                        data.GPUs[i].Name = _aNode.NowTime.Gpus[i].Name;
                        data.GPUs[i].ReferenceName = _aNode.NowTime.Gpus[i].ReferenceName;
                        data.GPUs[i].Temperature = _aNode.NowTime.Gpus[i].Temperature;
                        data.GPUs[i].CoreLoad = _aNode.NowTime.Gpus[i].Load;
                        // The per-GPU clocks and loads are stored in parallel arrays under Others,
                        // one slot per GPU, and index i must line up with Gpus. When
                        // SetOtherDataValue saw no GPUs it wrote one-element arrays of -1, but
                        // then Gpus is empty and this loop does not reach them.
                        data.GPUs[i].CoreClock = _aNode.NowTime.Others.GpuCoreClock[i];
                        data.GPUs[i].MemoryClock = _aNode.NowTime.Others.GpuMemoryClock[i];
                        data.GPUs[i].ShaderClock = _aNode.NowTime.Others.GpuShaderClock[i];
                        data.GPUs[i].MemoryControlLoad = _aNode.NowTime.Others.GpuMemoryControlLoad[i];
                        data.GPUs[i].MemoryLoad = _aNode.NowTime.Others.GpuMemoryLoad[i];
                        data.GPUs[i].VideoEngineLoad = _aNode.NowTime.Others.GpuVideoEngineLoad[i];
                        // Each GPU gets its own fans, as many as SetGpuValue stored for it.
                        data.GPUs[i].GpuFan = new Fan[_aNode.NowTime.Gpus[i].Fans.Length];

                        for (int j = 0; j < _aNode.NowTime.Gpus[i].Fans.Length; j++)
                        {
                            data.GPUs[i].GpuFan[j] = new Fan();
                            data.GPUs[i].GpuFan[j].Speed = _aNode.NowTime.Gpus[i].Fans[j];
                        }
                        // The numeric GPU fields are stored as strings by SetGpuValue. Null or
                        // empty text maps to -1, otherwise double.Parse or int.Parse reads it with
                        // the current culture, the same culture ToString used when writing. A
                        // stored "1530.5" reads back as 1530.5; text that does not parse throws,
                        // and the catch stops the loop for this and later GPUs.
                        data.GPUs[i].BooseCoreClock = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].BooseCoreClock) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].BooseCoreClock);
                        data.GPUs[i].MaxCoreClock = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].MaxCoreClock) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].MaxCoreClock);
                        data.GPUs[i].MaxMemoryCock = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].MaxMemoryCock) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].MaxMemoryCock);
                        data.GPUs[i].MemorySize = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].MemorySize) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].MemorySize);
                        data.GPUs[i].MemoryBandwidth = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].MemoryBandwidth) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].MemoryBandwidth);
                        // Text fields use "N/A" for null or empty input instead of -1.
                        data.GPUs[i].BiosVersion = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].BiosVersion) ? "N/A" : _aNode.NowTime.Gpus[i].BiosVersion;
                        // Shaders, TDP and BusWidth go through int.Parse, so a stored value with a
                        // decimal part, such as "2.5", makes the parse throw.
                        data.GPUs[i].Shaders = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].Shaders) ? -1 : int.Parse(_aNode.NowTime.Gpus[i].Shaders);
                        data.GPUs[i].Manufacturer = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].Manufacturer) ? "N/A" : _aNode.NowTime.Gpus[i].Manufacturer;
                        data.GPUs[i].PixelRate = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].PixelRate) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].PixelRate);
                        data.GPUs[i].TextureRate = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].TextureRate) ? -1 : double.Parse(_aNode.NowTime.Gpus[i].TextureRate);
                        data.GPUs[i].MemoryType = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].MemoryType) ? "N/A" : _aNode.NowTime.Gpus[i].MemoryType;
                        data.GPUs[i].TDP = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].TDP) ? -1 : int.Parse(_aNode.NowTime.Gpus[i].TDP);
                        data.GPUs[i].Technology = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].Technology) ? "N/A" : _aNode.NowTime.Gpus[i].Technology;
                        data.GPUs[i].BusWidth = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].BusWidth) ? -1 : int.Parse(_aNode.NowTime.Gpus[i].BusWidth);
                        data.GPUs[i].CodeName = string.IsNullOrEmpty(_aNode.NowTime.Gpus[i].CodeName) ? "N/A" : _aNode.NowTime.Gpus[i].CodeName;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// Runs only when the record has a Mainboard section; otherwise data.MainBoard keeps the
        /// value a new MyComputer holds.
        /// </summary>
        private static void BuildAndSetMainBoardData(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                if (_aNode.NowTime.Mainboard != null)
                {
                    data.MainBoard = new CAMV2.Data.HardwareStructure.MainBoard();
                    data.MainBoard.Name = _aNode.NowTime.Mainboard.Name;
                    data.MainBoard.ChipSet = _aNode.NowTime.Mainboard.ChipSet;
                    data.MainBoard.SouthBridge = _aNode.NowTime.Mainboard.SouthBridge;
                    data.MainBoard.VBat = _aNode.NowTime.Mainboard.VBat;
                    // Null BIOS strings become "N/A", the same default SetMainBoardValue uses when
                    // writing, so a value missing in both directions reads the same.
                    data.MainBoard.BIOSDate = _aNode.NowTime.Mainboard.BIOSDate == null ? "N/A" : _aNode.NowTime.Mainboard.BIOSDate;
                    data.MainBoard.BIOSVendor = _aNode.NowTime.Mainboard.BIOSVendor == null ? "N/A" : _aNode.NowTime.Mainboard.BIOSVendor;
                    data.MainBoard.BIOSVersion = _aNode.NowTime.Mainboard.BIOSVersion == null ? "N/A" : _aNode.NowTime.Mainboard.BIOSVersion;
                    // Both arrays are sized from the record, so the copy loops below stay in range
                    // as long as the record's Temperature and Fans arrays are not null; a null
                    // array throws and the catch ends the mainboard step.
                    data.MainBoard.Temperature = new double[_aNode.NowTime.Mainboard.Temperature.Length];
                    data.MainBoard.Fans = new Fan[_aNode.NowTime.Mainboard.Fans.Length];
                    int a = 0;
                    // The counter a walks the record's array in step with the foreach, copying by
                    // position into the new array.
                    foreach (double item in _aNode.NowTime.Mainboard.Temperature)
                    {
                        data.MainBoard.Temperature[a] = _aNode.NowTime.Mainboard.Temperature[a];
                        a++;
                    }
                    for (int i = 0; i < data.MainBoard.Fans.Length; i++)
                    {
                        data.MainBoard.Fans[i] = new Fan();
                        data.MainBoard.Fans[i].Speed = _aNode.NowTime.Mainboard.Fans[i];
                    }
                    // The voltage names and values are copied only when both are present, so the
                    // two arrays are always assigned together and never one without the other;
                    // ToArray gives the snapshot its own arrays, separate from the record's.
                    if (_aNode.NowTime.Mainboard.VoltageName != null && _aNode.NowTime.Mainboard.VoltageValue != null)
                    {
                        data.MainBoard.VoltageName = _aNode.NowTime.Mainboard.VoltageName.ToArray();
                        data.MainBoard.VoltageValue = _aNode.NowTime.Mainboard.VoltageValue.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// Only one slot is rebuilt no matter how many the record counts: slot 0 holds the stored
        /// name, type and total capacity, and any further slots stay null.
        /// </summary>
        private static void BuildAndSetRamData(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                // Slot is cast to int, truncating any fractional part, and sizes the slot array
                // before slot 0 is filled.
                int slotCount = (int)_aNode.NowTime.Ram.Slot;
                data.RAM = new RAM();
                data.RAM.RamSlot = new Slot[slotCount];
                    // A count of zero would leave no slot 0 to fill, so one slot is allocated
                    // instead; a record with Slot 0 still yields a single-slot array.
                    if (slotCount <= 0)
                    {
                        data.RAM.RamSlot = new Slot[1];
                    }
                    data.RAM.RamSlot[0] = new Slot();
                    data.RAM.RamSlot[0].Manufacturer = _aNode.NowTime.Ram.Name;
                    data.RAM.RamSlot[0].Type = _aNode.NowTime.Ram.Type;
                    // Capicity in the record is the rounded total from SetRamValue (the sum of
                    // each slot's capacity divided by 1024), and the whole total lands in slot 0
                    // in the slots' unit again. For two slots of 8192, the record holds 16, so
                    // slot 0 reads back as 16384.
                    data.RAM.RamSlot[0].Capacity = (long)(_aNode.NowTime.Ram.Capicity * 1024);

                // Available and used memory come from Others, not from the Ram section, matching
                // where SetOtherDataValue stores them.
                data.RAM.AvailableMemory = _aNode.NowTime.Others.RamAvailableMemory;
                data.RAM.UsedMemory = _aNode.NowTime.Others.RamUsedMemory;
                data.RAM.Load = _aNode.NowTime.Ram.Load;
                // The timing strings fall back to "N/A" when null; SetRamValue writes them
                // unchanged, so a null in the snapshot is stored as null and comes back as "N/A".
                data.RAM.CASLatency = _aNode.NowTime.Ram.CASLatency == null ? "N/A" : _aNode.NowTime.Ram.CASLatency;
                data.RAM.RASToCASDelay = _aNode.NowTime.Ram.RASToCASDelay == null ? "N/A" : _aNode.NowTime.Ram.RASToCASDelay;
                data.RAM.RASPrecharge = _aNode.NowTime.Ram.RASPrecharge == null ? "N/A" : _aNode.NowTime.Ram.RASPrecharge;
                data.RAM.TRAS = _aNode.NowTime.Ram.TRAS == null ? "N/A" : _aNode.NowTime.Ram.TRAS;
                data.RAM.Frequency = _aNode.NowTime.Ram.Frequency == null ? "N/A" : _aNode.NowTime.Ram.Frequency;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// HDDs and Disks are built in one try block, so an exception while building HDDs skips the
        /// Disks array entirely, and BuildAndSetTop5Data then fails on Disks[0].
        /// </summary>
        private static void BuildAndSetHddDiskData(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                data.HDDs = new CAMV2.Data.HardwareStructure.HDD[_aNode.NowTime.Hdds.Length];
                for (int i = 0; i < _aNode.NowTime.Hdds.Length; i++)
                {
                    data.HDDs[i] = new CAMV2.Data.HardwareStructure.HDD();
                    data.HDDs[i].Name = _aNode.NowTime.Hdds[i].Name;
                    // The stored TotalGB is a double and is cast to ulong, dropping any fraction:
                    // 476.94 becomes 476.
                    data.HDDs[i].TotalSpace = (ulong)_aNode.NowTime.Hdds[i].TotalGB;
                    data.HDDs[i].Temperature = _aNode.NowTime.Hdds[i].Temperature;
                    // SmartData is deep-cloned so the rebuilt HDD does not share that object with
                    // the record.
                    data.HDDs[i].SmartData = DeepCloneHelper.DeepClone(_aNode.NowTime.Hdds[i].SmartData);
                }
                // Disks come from the record's Disks list, which SetDisksValue fills from the
                // snapshot's Disks, separately from the HDD list.
                data.Disks = new CAMV2.Data.HardwareStructure.Disk[_aNode.NowTime.Disks.Length];
                int a = 0;
                foreach (Disk item in _aNode.NowTime.Disks)
                {
                    data.Disks[a] = new CAMV2.Data.HardwareStructure.Disk();
                    data.Disks[a].DiskName = item.Name;
                    data.Disks[a].TotalGB = item.TotalGB;
                    data.Disks[a].UsedSpace = item.UsedSpace;
                    // Available space is not stored in the record; it is derived here as total
                    // minus used, so a disk with TotalGB 500 and UsedSpace 120.5 reads back 379.5
                    // available.
                    data.Disks[a].AvailableGB = data.Disks[a].TotalGB - data.Disks[a].UsedSpace;
                    a++;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// Fills the network section and the top-five lists. It writes into data.Disks[0],
        /// data.CPUs[0] and data.RAM, so it needs the disk, CPU and RAM builders to have run first,
        /// and an empty Disks or CPUs array makes it throw into the catch.
        /// </summary>
        private static void BuildAndSetTop5Data(ref MyComputer data, GraphXMLStructure _aNode)
        {
            try
            {
                // A new list replaces any earlier one, so the disk top list holds only this
                // record's five entries.
                data.Disks[0].DiskProcess = new List<DiskDataReportArgs>();
                data.Disks[0].DiskProcess.Clear();
                data.NetStatus = new Network();
                data.NetStatus.HostIP = _aNode.NowTime.Others.HostIp;
                data.NetStatus.HostName = _aNode.NowTime.Others.HostName;
                data.NetStatus.PublicIP = _aNode.NowTime.Others.PublicIp;
                data.NetStatus.SubNetMask = _aNode.NowTime.Others.SubNetMask;
                data.NetStatus.MacAddress = _aNode.NowTime.Others.MacAddress;
                data.NetStatus.OsVersion = _aNode.NowTime.Others.OsVersion;
                // The stored upload and download rates are cast to int, truncating toward zero:
                // 1534.9 becomes 1534.
                data.NetStatus.Upload = (int)_aNode.NowTime.NetWork.Upload;
                data.NetStatus.Download = (int)_aNode.NowTime.NetWork.Download;
                data.NetStatus.NetUseOfCpuProcess = new List<TcpDataReportArgs>();
                data.NetStatus.NetUseOfCpuProcess.Clear();
                // Exactly five entries are read from each stored top list, matching the five that
                // BuildTopAppArrays creates; a record with fewer entries throws here and the catch
                // ends the step.
                data.CPUs[0].CPUtop5 = new Top5[5];
                data.RAM.RAMtop5 = new Top5[5];
                for (int i = 0; i < 5; i++)
                {
                    data.CPUs[0].CPUtop5[i] = new Top5();
                    data.RAM.RAMtop5[i] = new Top5();
                    data.CPUs[0].CPUtop5[i].Name = _aNode.NowTime.CpuTopApp[i].Name;
                    data.CPUs[0].CPUtop5[i].Value = _aNode.NowTime.CpuTopApp[i].Load;
                    data.RAM.RAMtop5[i].Name = _aNode.NowTime.RamTopApp[i].Name;
                    data.RAM.RAMtop5[i].Value = _aNode.NowTime.RamTopApp[i].Load;

                    // The disk and network tops are rebuilt as report-argument objects whose speed
                    // fields are integers, so a stored load of 12.7 becomes 12.
                    data.Disks[0].DiskProcess.Add(new DiskDataReportArgs { ImageName = _aNode.NowTime.HddTopApp[i].Name, TotalSizeSpeed = (long)_aNode.NowTime.HddTopApp[i].Load });
                    data.NetStatus.NetUseOfCpuProcess.Add(new TcpDataReportArgs { ImageName = _aNode.NowTime.NetTopApp[i].Name, TotalSpeed = (int)_aNode.NowTime.NetTopApp[i].Load });

                }

                // Only the GPU top-app name is restored, and only onto the first GPU; the summed
                // load that SetAppTops stores alongside it is not read back.
                if (data.GPUs != null && data.GPUs.Length > 0)
                    data.GPUs[0].GpuAppName = _aNode.NowTime.GpuTopApp[0].Name;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }

        /// <summary>
        /// Fills the record passed in; _aNode must already be non-null because SetNowTime assigns
        /// into it without a check. SetNowTime must run first because it creates the NowTime object
        /// every later setter writes into, and SetAppTops must follow the CPU, RAM, disk and
        /// network setters only in the sense that it reads the snapshot, not the record, so its
        /// place among them is not order-sensitive beyond NowTime existing.
        /// </summary>
        public static void TransferDataToGraphRecord(ref GraphXMLStructure _aNode, MyComputer data)
        {
            SetNowTime(ref _aNode);
            SetCpuValue(ref _aNode, data);
            SetGpuValue(ref _aNode, data);
            SetMainBoardValue(ref _aNode, data);
            SetRamValue(ref _aNode, data);
            SetHddValue(ref _aNode, data);
            SetDisksValue(ref _aNode, data);
            SetNetworkValue(ref _aNode, data);
            SetAppTops(ref _aNode, data);
            SetOtherDataValue(ref _aNode, data);
        }

        /// <summary>
        /// Replaces NowTime with a new object, dropping everything the record held before, so this
        /// has to be the first step of each write.
        /// </summary>
        private static void SetNowTime(ref GraphXMLStructure _aNode)
        {
            // Time
            _aNode.NowTime = new TimeNow();
            // The local clock is read once, so every field comes from the same moment.
            DateTime now = DateTime.Now;
            _aNode.NowTime.Year = now.Year;
            _aNode.NowTime.Month = now.Month;
            _aNode.NowTime.Day = now.Day;
            _aNode.NowTime.Hour = now.Hour;
            _aNode.NowTime.Minute = now.Minute;
            _aNode.NowTime.Second = now.Second;
        }

        /// <summary>
        /// Writes one Cpu entry per snapshot CPU. Math.Round here uses the default midpoint-to-even
        /// rule, so a load of 12.345 is stored as 12.34 and a fan speed of 1200.5 as 1200.
        /// </summary>
        private static void SetCpuValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                int i = 0;
                _aNode.NowTime.Cpus = new Cpu[data.CPUs.Length];
                foreach (CPU cpu in data.CPUs)
                {
                    _aNode.NowTime.Cpus[i] = new Cpu();
                    _aNode.NowTime.Cpus[i].Name = cpu.Name;
                    _aNode.NowTime.Cpus[i].Load = Math.Round(cpu.Load, 2);
                    _aNode.NowTime.Cpus[i].Temperature = Math.Round(cpu.Temperature, 2);
                    _aNode.NowTime.Cpus[i].BaseClock = cpu.BaseClock;
                    // Unlike the read side, each CPU's own fans are written, so a write and read
                    // round trip gives every CPU the first CPU's fan speeds.
                    _aNode.NowTime.Cpus[i].Fans = new double[cpu.Fans.Length];
                    int j = 0;
                    foreach (Fan fan in cpu.Fans)
                    {
                        _aNode.NowTime.Cpus[i].Fans[j] = Math.Round(fan.Speed, 0);
                        j++;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                // The write direction reports failures through ExceptionProcess, while the read
                // direction and CopyData use ExceptionForClient.
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Requires data.GPUs to be non-null; a null array throws on the first line and the catch
        /// leaves Gpus unassigned, which the read side treats as no GPUs.
        /// </summary>
        private static void SetGpuValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                int i = 0;
                _aNode.NowTime.Gpus = new Gpu[data.GPUs.Length];
                foreach (GPU gpu in data.GPUs)
                {
                    _aNode.NowTime.Gpus[i] = new Gpu();
                    _aNode.NowTime.Gpus[i].Name = gpu.Name;
                    _aNode.NowTime.Gpus[i].ReferenceName = gpu.ReferenceName;
                    _aNode.NowTime.Gpus[i].Load = Math.Round(gpu.CoreLoad, 2);
                    _aNode.NowTime.Gpus[i].Temperature = Math.Round(gpu.Temperature, 2);
                    // Numeric GPU fields are rounded to two decimals and stored as text, which
                    // BuildAndSetGpuData parses back; a -1 placed there on a previous read is
                    // written as "-1" and reads back as -1.
                    _aNode.NowTime.Gpus[i].BooseCoreClock = Math.Round(gpu.BooseCoreClock, 2).ToString();
                    _aNode.NowTime.Gpus[i].MaxCoreClock = Math.Round(gpu.MaxCoreClock, 2).ToString();
                    _aNode.NowTime.Gpus[i].MaxMemoryCock = Math.Round(gpu.MaxMemoryCock, 2).ToString();
                    _aNode.NowTime.Gpus[i].MemorySize = Math.Round(gpu.MemorySize, 2).ToString();
                    _aNode.NowTime.Gpus[i].MemoryBandwidth = Math.Round(gpu.MemoryBandwidth, 2).ToString();
                    // ToString on these members needs them to be non-null; a null throws, and the
                    // catch leaves this entry and later entries of Gpus unfilled.
                    _aNode.NowTime.Gpus[i].BiosVersion = gpu.BiosVersion.ToString();
                    _aNode.NowTime.Gpus[i].Shaders = gpu.Shaders.ToString();
                    _aNode.NowTime.Gpus[i].Manufacturer = gpu.Manufacturer.ToString();
                    _aNode.NowTime.Gpus[i].PixelRate = gpu.PixelRate.ToString();
                    _aNode.NowTime.Gpus[i].TextureRate = gpu.TextureRate.ToString();
                    _aNode.NowTime.Gpus[i].MemoryType = gpu.MemoryType.ToString();
                    _aNode.NowTime.Gpus[i].TDP = gpu.TDP.ToString();
                    _aNode.NowTime.Gpus[i].Technology = gpu.Technology.ToString();
                    _aNode.NowTime.Gpus[i].BusWidth = gpu.BusWidth.ToString();
                    _aNode.NowTime.Gpus[i].CodeName = gpu.CodeName;
                    _aNode.NowTime.Gpus[i].SLI_CrossFire = gpu.SLI_CrossFire;
                    // Each GPU's own fan list is stored, rounded to whole speeds.
                    _aNode.NowTime.Gpus[i].Fans = new double[gpu.GpuFan.Length];
                    int j = 0;
                    foreach (Fan fan in gpu.GpuFan)
                    {
                        _aNode.NowTime.Gpus[i].Fans[j] = Math.Round(fan.Speed, 0);
                        j++;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Requires data.MainBoard and its Temperature and Fans arrays to be non-null; otherwise
        /// the catch leaves a Mainboard section with only the fields set before the failure.
        /// </summary>
        private static void SetMainBoardValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                int i = 0;
                _aNode.NowTime.Mainboard = new MainBoard();
                _aNode.NowTime.Mainboard.Name = data.MainBoard.Name;
                _aNode.NowTime.Mainboard.ChipSet = data.MainBoard.ChipSet;
                _aNode.NowTime.Mainboard.SouthBridge = data.MainBoard.SouthBridge;
                _aNode.NowTime.Mainboard.VBat = data.MainBoard.VBat;
                // Null BIOS strings are stored as "N/A", the same default the read side applies.
                _aNode.NowTime.Mainboard.BIOSDate = data.MainBoard.BIOSDate == null ? "N/A" : data.MainBoard.BIOSDate;
                _aNode.NowTime.Mainboard.BIOSVendor = data.MainBoard.BIOSVendor == null ? "N/A" : data.MainBoard.BIOSVendor;
                _aNode.NowTime.Mainboard.BIOSVersion = data.MainBoard.BIOSVersion == null ? "N/A" : data.MainBoard.BIOSVersion;
                _aNode.NowTime.Mainboard.Temperature = new double[data.MainBoard.Temperature.Length];
                foreach (double temperature in data.MainBoard.Temperature)
                {
                    // Temperatures are rounded to two decimals; the shared counter i is reset
                    // before the fan loop below reuses it.
                    _aNode.NowTime.Mainboard.Temperature[i] = Math.Round(temperature, 2);
                    i++;
                }
                _aNode.NowTime.Mainboard.Fans = new double[data.MainBoard.Fans.Length];
                for (i = 0; i < data.MainBoard.Fans.Length; i++)
                {
                    // Mainboard fan speeds keep two decimals, while CPU and GPU fan speeds are
                    // rounded to whole numbers.
                    _aNode.NowTime.Mainboard.Fans[i] = Math.Round(data.MainBoard.Fans[i].Speed, 2);
                }
                // Voltage arrays are written only when both exist, keeping names and values
                // paired.
                if (data.MainBoard.VoltageName != null && data.MainBoard.VoltageValue != null)
                {
                _aNode.NowTime.Mainboard.VoltageName = data.MainBoard.VoltageName.ToArray();
                    _aNode.NowTime.Mainboard.VoltageValue = data.MainBoard.VoltageValue.ToArray();
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Summarizes all slots into one Ram entry: the name and type come from slot 0, Slot
        /// records how many slots the snapshot had, and Capicity is the sum of each slot's capacity
        /// divided by 1024.
        /// </summary>
        private static void SetRamValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                _aNode.NowTime.Ram = new Ram();
                _aNode.NowTime.Ram.Load = Math.Round(data.RAM.Load, 2);
                _aNode.NowTime.Ram.Name = data.RAM.RamSlot[0].Manufacturer;
                _aNode.NowTime.Ram.Type = data.RAM.RamSlot[0].Type;
                _aNode.NowTime.Ram.Slot = data.RAM.RamSlot.Length;
                // Capicity is reset before summing so the loop adds only this snapshot's slots.
                _aNode.NowTime.Ram.Capicity = 0;
                for (int i = 0; i < data.RAM.RamSlot.Length; i++)
                    _aNode.NowTime.Ram.Capicity += Math.Round(data.RAM.RamSlot[i].Capacity / 1024.00, 0);

         
                // The timing strings are written as they are, nulls included; the read side turns
                // null into "N/A".
                _aNode.NowTime.Ram.CASLatency = data.RAM.CASLatency;
                _aNode.NowTime.Ram.RASToCASDelay = data.RAM.RASToCASDelay;
                _aNode.NowTime.Ram.RASPrecharge = data.RAM.RASPrecharge;
                _aNode.NowTime.Ram.TRAS = data.RAM.TRAS;
                _aNode.NowTime.Ram.Frequency = data.RAM.Frequency;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Writes one HDD entry per snapshot drive, with SmartData deep-cloned so later changes to
        /// the live snapshot do not alter the record.
        /// </summary>
        private static void SetHddValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                int i = 0;
                _aNode.NowTime.Hdds = new HDD[data.HDDs.Length];
                foreach (CAMV2.Data.HardwareStructure.HDD hdd in data.HDDs)
                {
                    _aNode.NowTime.Hdds[i] = new HDD();
                    _aNode.NowTime.Hdds[i].Name = hdd.Name;
                    _aNode.NowTime.Hdds[i].UsedSpace = Math.Round(hdd.UsedSpace, 2);
                    _aNode.NowTime.Hdds[i].Temperature = Math.Round(hdd.Temperature, 2);
                    // TotalSpace is a whole number, so converting to double and rounding to two
                    // decimals keeps its value; the read side casts it back to ulong.
                    _aNode.NowTime.Hdds[i].TotalGB = Math.Round((double)hdd.TotalSpace, 2);
                    _aNode.NowTime.Hdds[i].SmartData = DeepCloneHelper.DeepClone(hdd.SmartData);
                    i++;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Stores only the two rates; the host and address fields go into Others in
        /// SetOtherDataValue.
        /// </summary>
        private static void SetNetworkValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                _aNode.NowTime.NetWork = new Net();
                _aNode.NowTime.NetWork.Download = data.NetStatus.Download;
                _aNode.NowTime.NetWork.Upload = data.NetStatus.Upload;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Stores name, used and total space per disk, rounded to two decimals; available space is
        /// left out because the read side recomputes it as the difference.
        /// </summary>
        private static void SetDisksValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                _aNode.NowTime.Disks = new Disk[data.Disks.Length];
                int i = 0;
                foreach (CAMV2.Data.HardwareStructure.Disk disk in data.Disks)
                {
                    _aNode.NowTime.Disks[i] = new Disk();
                    _aNode.NowTime.Disks[i].Name = disk.DiskName;
                    _aNode.NowTime.Disks[i].UsedSpace = Math.Round(disk.UsedSpace, 2);
                    _aNode.NowTime.Disks[i].TotalGB = Math.Round(disk.TotalGB, 2);
                    i++;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Needs data.CPUs to have at least one entry: CpuMaxClock and the CPU description strings
        /// come from CPUs[0], and an empty array throws into the catch, leaving Others with only
        /// its defaults.
        /// </summary>
        private static void SetOtherDataValue(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                _aNode.NowTime.Others = new OtherData();
                _aNode.NowTime.Others.CpuMaxClock = data.CPUs[0].MaxClock;
                // The six GPU arrays are parallel, one slot per GPU in the same order as the Gpus
                // entries SetGpuValue wrote, which is what lets the read side index them with the
                // same i.
                if( data.GPUs != null && data.GPUs.Length > 0 )
                { 
                    _aNode.NowTime.Others.GpuCoreClock = new double[data.GPUs.Length];
                    _aNode.NowTime.Others.GpuMemoryClock = new double[data.GPUs.Length];
                    _aNode.NowTime.Others.GpuMemoryControlLoad = new double[data.GPUs.Length];
                    _aNode.NowTime.Others.GpuMemoryLoad = new double[data.GPUs.Length];
                    _aNode.NowTime.Others.GpuShaderClock = new double[data.GPUs.Length];
                    _aNode.NowTime.Others.GpuVideoEngineLoad = new double[data.GPUs.Length];
                    for (int i = 0; i < data.GPUs.Length; i++)
                    {
                        _aNode.NowTime.Others.GpuCoreClock[i] = data.GPUs[i].CoreClock;
                        _aNode.NowTime.Others.GpuMemoryClock[i] = data.GPUs[i].MemoryClock;
                        _aNode.NowTime.Others.GpuMemoryControlLoad[i] = data.GPUs[i].MemoryControlLoad;
                        _aNode.NowTime.Others.GpuMemoryLoad[i] = data.GPUs[i].MemoryLoad;
                        _aNode.NowTime.Others.GpuShaderClock[i] = data.GPUs[i].ShaderClock;
                        _aNode.NowTime.Others.GpuVideoEngineLoad[i] = data.GPUs[i].VideoEngineLoad;
                    }
                }
                else
                { 
                    // With no GPUs each array holds a single -1 so the fields are never null in
                    // the record; the read side does not reach them because Gpus is then empty.
                    _aNode.NowTime.Others.GpuCoreClock = new double[] { -1 };
                    _aNode.NowTime.Others.GpuMemoryClock = new double[] { -1 };
                    _aNode.NowTime.Others.GpuMemoryControlLoad = new double[] { -1 };
                    _aNode.NowTime.Others.GpuMemoryLoad = new double[] { -1 };
                    _aNode.NowTime.Others.GpuShaderClock = new double[] { -1 };
                    _aNode.NowTime.Others.GpuVideoEngineLoad = new double[] { -1 };
                }
                _aNode.NowTime.Others.RamAvailableMemory = data.RAM.AvailableMemory;
                _aNode.NowTime.Others.RamUsedMemory = data.RAM.UsedMemory;
                _aNode.NowTime.Others.HostIp = data.NetStatus.HostIP;
                _aNode.NowTime.Others.HostName = data.NetStatus.HostName;
                _aNode.NowTime.Others.PublicIp = data.NetStatus.PublicIP;
                _aNode.NowTime.Others.MacAddress = data.NetStatus.MacAddress;
                _aNode.NowTime.Others.SubNetMask = data.NetStatus.SubNetMask;
                _aNode.NowTime.Others.OsVersion = data.NetStatus.OsVersion;
                // RegionName is stored here, and the read side restores it before running any
                // builder.
                _aNode.NowTime.Others.RegionName = data.RegionName;

                _aNode.NowTime.Others.CpuBusSpeed = data.CPUs[0].BusSpeed;
                _aNode.NowTime.Others.CpuCodeName = data.CPUs[0].CodeName;
                _aNode.NowTime.Others.CpuCoreVoltage = data.CPUs[0].CoreVoltage;
                _aNode.NowTime.Others.CpuManufacturingProcess = data.CPUs[0].ManufacturingProcess;
                _aNode.NowTime.Others.CpuThermalDesignPower = data.CPUs[0].ThermalDesignPower;
                _aNode.NowTime.Others.CpuPackage = data.CPUs[0].Package;
                _aNode.NowTime.Others.Multiplier = data.CPUs[0].Multiplier;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Pre-creates five empty entries in each top list so SetAppTops can assign fields by
        /// index; entries SetAppTops does not fill keep the values a new TopApps holds.
        /// </summary>
        private static void BuildTopAppArrays(ref GraphXMLStructure _aNode)
        {
            //---------
            // Tops
            //---------
            _aNode.NowTime.CpuTopApp = new TopApps[5];
            _aNode.NowTime.GpuTopApp = new TopApps[5];
            _aNode.NowTime.RamTopApp = new TopApps[5];
            _aNode.NowTime.NetTopApp = new TopApps[5];
            _aNode.NowTime.HddTopApp = new TopApps[5];
            for (int k = 0; k < 5; k++)
            {
                _aNode.NowTime.CpuTopApp[k] = new TopApps();
                _aNode.NowTime.GpuTopApp[k] = new TopApps();
                _aNode.NowTime.RamTopApp[k] = new TopApps();
                _aNode.NowTime.NetTopApp[k] = new TopApps();
                _aNode.NowTime.HddTopApp[k] = new TopApps();
            }

        }

        /// <summary>
        /// Writes the five CPU and RAM top entries unconditionally, so data.CPUs[0].CPUtop5 and
        /// data.RAM.RAMtop5 must hold at least five entries; fewer makes the loop throw into the
        /// catch.
        /// </summary>
        private static void SetAppTops(ref GraphXMLStructure _aNode, MyComputer data)
        {
            try
            {
                BuildTopAppArrays(ref _aNode);
                for (int i = 0; i < 5; i++)
                {
                    // A null process name is stored as "N/A"; loads are rounded to two decimals.
                    _aNode.NowTime.CpuTopApp[i].Name = data.CPUs[0].CPUtop5[i].Name != null ? data.CPUs[0].CPUtop5[i].Name : "N/A";
                    _aNode.NowTime.CpuTopApp[i].Load = Math.Round(data.CPUs[0].CPUtop5[i].Value, 2);
                    _aNode.NowTime.RamTopApp[i].Name = data.RAM.RAMtop5[i].Name != null ? data.RAM.RAMtop5[i].Name : "N/A";
                    _aNode.NowTime.RamTopApp[i].Load = Math.Round(data.RAM.RAMtop5[i].Value, 2);
                    // The network and disk lists may hold fewer than five items; the index check
                    // writes only the ones present, so with three network processes, entries 3 and
                    // 4 keep their defaults.
                    if (data.NetStatus.NetUseOfCpuProcess != null && i < data.NetStatus.NetUseOfCpuProcess.Count)
                    {
                        _aNode.NowTime.NetTopApp[i].Name = data.NetStatus.NetUseOfCpuProcess[i].ImageName != null ? data.NetStatus.NetUseOfCpuProcess[i].ImageName : "N/A";
                        _aNode.NowTime.NetTopApp[i].Load = data.NetStatus.NetUseOfCpuProcess[i].TotalSpeed;
                    }
                    if (data.Disks[0].DiskProcess != null && i < data.Disks[0].DiskProcess.Count)
                    {
                        _aNode.NowTime.HddTopApp[i].Name = data.Disks[0].DiskProcess[i].ImageName != null ? data.Disks[0].DiskProcess[i].ImageName : "N/A";
                        _aNode.NowTime.HddTopApp[i].Load = data.Disks[0].DiskProcess[i].TotalSizeSpeed;
                    }
                }

                // Only the first GPU top entry is used: its name comes from the first GPU and its
                // load is the sum of every GPU's core load, so two GPUs at 40 and 30 store 70, not
                // an average.
                if (data.GPUs != null && data.GPUs.Length > 0)
                {
                    _aNode.NowTime.GpuTopApp[0].Name = data.GPUs[0].GpuAppName;
                    _aNode.NowTime.GpuTopApp[0].Load = 0;
                    for (int i = 0; i < data.GPUs.Length; i++)
                    {
                        _aNode.NowTime.GpuTopApp[0].Load += data.GPUs[i].CoreLoad;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Copies part of one snapshot into an existing one; tempData must be non-null since its
        /// fields are assigned directly. Fields not named below, such as the BIOS strings or the
        /// GPU descriptive fields, keep whatever tempData held before, and a failure midway leaves
        /// tempData partly replaced.
        /// </summary>
        public static void CopyData(ref MyComputer tempData, MyComputer data)
        {
            try
            {
                // Each CPU gets a new object with only the listed values; top-five entries and
                // fans are copied for the first CPU only.
                tempData.CPUs = new CPU[data.CPUs.Length];
                int z = 0;
                for (z = 0; z < data.CPUs.Length; z++)
                {
                    tempData.CPUs[z] = new CPU();
                    tempData.CPUs[z].Clock = data.CPUs[z].Clock;
                    tempData.CPUs[z].CoreCount = data.CPUs[z].CoreCount;
                    tempData.CPUs[z].Load = data.CPUs[z].Load;
                    tempData.CPUs[z].MaxClock = data.CPUs[z].MaxClock;
                    tempData.CPUs[z].Name = data.CPUs[z].Name;
                    tempData.CPUs[z].Power_Package = data.CPUs[z].Power_Package;
                    tempData.CPUs[z].Temperature = data.CPUs[z].Temperature;

                }
                // The top-five array is sized from the source, but the loop below fills exactly
                // five entries, so the source needs at least five for the copy to finish.
                tempData.CPUs[0].CPUtop5 = new Top5[data.CPUs[0].CPUtop5.Length];
                tempData.CPUs[0].Fans = new Fan[data.CPUs[0].Fans.Length];
                for (z = 0; z < 5; z++)
                {
                    tempData.CPUs[0].CPUtop5[z] = new Top5();
                    tempData.CPUs[0].CPUtop5[z].Name = data.CPUs[0].CPUtop5[z].Name;
                    tempData.CPUs[0].CPUtop5[z].Value = data.CPUs[0].CPUtop5[z].Value;
                }
                for (z = 0; z < data.CPUs[0].Fans.Length; z++)
                {
                    tempData.CPUs[0].Fans[z] = new Fan();
                    tempData.CPUs[0].Fans[z].Speed = data.CPUs[0].Fans[z].Speed;
                }
                // Disks are copied field by field into new objects, so editing a disk in tempData
                // leaves data untouched.
                tempData.Disks = new CAMV2.Data.HardwareStructure.Disk[data.Disks.Length];
                for (z = 0; z < data.Disks.Length; z++)
                {
                    tempData.Disks[z] = new CAMV2.Data.HardwareStructure.Disk();
                    tempData.Disks[z].AvailableGB = data.Disks[z].AvailableGB;
                    tempData.Disks[z].DiskFromat = data.Disks[z].DiskFromat;
                    tempData.Disks[z].DiskName = data.Disks[z].DiskName;
                    tempData.Disks[z].DiskRead = data.Disks[z].DiskRead;
                    tempData.Disks[z].DiskType = data.Disks[z].DiskType;
                    tempData.Disks[z].DiskWrite = data.Disks[z].DiskWrite;
                    tempData.Disks[z].StatusOK = data.Disks[z].StatusOK;
                    tempData.Disks[z].TotalGB = data.Disks[z].TotalGB;
                    tempData.Disks[z].UsedSpace = data.Disks[z].UsedSpace;
                }
                // ToList gives tempData its own list, but the DiskDataReportArgs items in it are
                // the same objects as in data.
                tempData.Disks[0].DiskProcess = data.Disks[0].DiskProcess.ToList();
                // Requires data.GPUs to be non-null; the read side can leave it unassigned when a
                // record has no GPU section.
                tempData.GPUs = new GPU[data.GPUs.Length];
                for (z = 0; z < data.GPUs.Length; z++)
                {
                    tempData.GPUs[z] = new GPU();
                    tempData.GPUs[z].CoreClock = data.GPUs[z].CoreClock;
                    tempData.GPUs[z].CoreLoad = data.GPUs[z].CoreLoad;
                    tempData.GPUs[z].FanControl = data.GPUs[z].FanControl;
                    // GPU fans get new Fan objects per GPU, so speeds can change in one snapshot
                    // without affecting the other.
                    tempData.GPUs[z].GpuFan = new Fan[data.GPUs[z].GpuFan.Length];
                    int u = 0;
                    for (u = 0; u < data.GPUs[z].GpuFan.Length; u++)
                    {
                        tempData.GPUs[z].GpuFan[u] = new Fan();
                        tempData.GPUs[z].GpuFan[u].Speed = data.GPUs[z].GpuFan[u].Speed;
                    }
                    tempData.GPUs[z].IsNvidia = data.GPUs[z].IsNvidia;
                    tempData.GPUs[z].MemoryClock = data.GPUs[z].MemoryClock;
                    tempData.GPUs[z].MemoryControlLoad = data.GPUs[z].MemoryControlLoad;
                    tempData.GPUs[z].MemoryLoad = data.GPUs[z].MemoryLoad;
                    tempData.GPUs[z].Name = data.GPUs[z].Name;
                    tempData.GPUs[z].ShaderClock = data.GPUs[z].ShaderClock;
                    tempData.GPUs[z].Temperature = data.GPUs[z].Temperature;
                    tempData.GPUs[z].VideoEngineLoad = data.GPUs[z].VideoEngineLoad;
                }
                // Copies each HDD with new fan objects; SmartData is not among the copied fields.
                tempData.HDDs = new CAMV2.Data.HardwareStructure.HDD[data.HDDs.Length];
                for (z = 0; z < data.HDDs.Length; z++)
                {
                    tempData.HDDs[z] = new CAMV2.Data.HardwareStructure.HDD();
                    tempData.HDDs[z].Fans = new Fan[data.HDDs[z].Fans.Length];
                    int c = 0;
                    for (c = 0; c < data.HDDs[z].Fans.Length; c++)
                    {
                        tempData.HDDs[z].Fans[c] = new Fan();
                        tempData.HDDs[z].Fans[c].Speed = data.HDDs[z].Fans[c].Speed;
                    }
                    tempData.HDDs[z].FreeVolume = data.HDDs[z].FreeVolume;
                    tempData.HDDs[z].Name = data.HDDs[z].Name;
                    tempData.HDDs[z].Temperature = data.HDDs[z].Temperature;
                    tempData.HDDs[z].TotalSpace = data.HDDs[z].TotalSpace;
                    tempData.HDDs[z].UsedSpace = data.HDDs[z].UsedSpace;
                }
                // The mainboard gets a new object with its own fan and temperature arrays.
                tempData.MainBoard = new CAMV2.Data.HardwareStructure.MainBoard();
                tempData.MainBoard.Name = data.MainBoard.Name;
                tempData.MainBoard.ChipSet = data.MainBoard.ChipSet;
                tempData.MainBoard.SouthBridge = data.MainBoard.SouthBridge;
                tempData.MainBoard.VBat = data.MainBoard.VBat;
                tempData.MainBoard.Fans = new Fan[data.MainBoard.Fans.Length];
                for (z = 0; z < data.MainBoard.Fans.Length; z++)
                {
                    tempData.MainBoard.Fans[z] = new Fan();
                    tempData.MainBoard.Fans[z].Speed = data.MainBoard.Fans[z].Speed;
                }
                tempData.MainBoard.Temperature = new double[data.MainBoard.Temperature.Length];
                for (z = 0; z < data.MainBoard.Temperature.Length; z++)
                {
                    tempData.MainBoard.Temperature[z] = data.MainBoard.Temperature[z];
                }
                // Voltage arrays are copied only when both exist, as in the other two directions.
                if (data.MainBoard.VoltageName != null && data.MainBoard.VoltageValue != null)
                {
                    tempData.MainBoard.VoltageName = data.MainBoard.VoltageName.ToArray();
                    tempData.MainBoard.VoltageValue = data.MainBoard.VoltageValue.ToArray();
                }
                tempData.NetStatus = new Network();
                tempData.NetStatus.Download = data.NetStatus.Download;
                tempData.NetStatus.HostIP = data.NetStatus.HostIP;
                tempData.NetStatus.HostName = data.NetStatus.HostName;
                tempData.NetStatus.MacAddress = data.NetStatus.MacAddress;
                // These list assignments share the same list objects with data, so adding to or
                // clearing one snapshot's list changes the other.
                tempData.NetStatus.NetUseOfCpuProcess = data.NetStatus.NetUseOfCpuProcess;
                tempData.NetStatus.NetworkList = data.NetStatus.NetworkList;
                tempData.NetStatus.OsVersion = data.NetStatus.OsVersion;
                tempData.NetStatus.PublicIP = data.NetStatus.PublicIP;
                tempData.NetStatus.SubNetMask = data.NetStatus.SubNetMask;
                tempData.NetStatus.Upload = data.NetStatus.Upload;
                tempData.RAM = new RAM();
                tempData.RAM.AvailableMemory = data.RAM.AvailableMemory;
                tempData.RAM.Load = data.RAM.Load;
                // RamSlot and RAMtop5 are shared by reference too, unlike the CPU top five, which
                // is copied into new entries.
                tempData.RAM.RamSlot = data.RAM.RamSlot;
                tempData.RAM.RAMtop5 = data.RAM.RAMtop5;
                tempData.RAM.UsedMemory = data.RAM.UsedMemory;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionForClient(ex);
            }
        }
    }
}
