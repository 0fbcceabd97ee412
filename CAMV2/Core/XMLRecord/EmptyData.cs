/*
 * Builds a placeholder MyComputer snapshot in which every reading is marked as absent: most
 * numbers become -1, a few become 0, and texts become "N/A". CPUs, GPUs, HDDs, disks and mainboard
 * fans each get one-element arrays, and the CPU and RAM top lists get five entries. GridFanHub,
 * HuePlusLed and KrakenCooler are left null. The result is kept in a static field that each call
 * replaces with a fresh object, so an earlier caller keeps its own instance. Any exception while
 * filling is written to the error log through ErrorXMLProcess, and the object is returned as far
 * as it was filled.
 */
using static CAMV2.Data.HardwareStructure;
using System;
using System.Collections.Generic;

namespace CAMV2.Core.XMLRecord
{
    public class EmptyData
    {
        /// <summary>
        /// Holds the most recently built placeholder; each call assigns a new MyComputer to it
        /// before filling.
        /// </summary>
        static MyComputer _emptyData = null;


        /// <summary>
        /// If the MyComputer constructor itself throws, the field is not reassigned. The method
        /// then returns the object from an earlier call, or null on the first call.
        /// </summary>
        public static MyComputer BuildEmptyData()
        {
            try
            {
                _emptyData = new MyComputer();

                _emptyData.LastUpdateTime = new DateTime(1, 1, 1, 0, 0, 0);            

                #region 填入陣列
                _emptyData.CPUs = new CPU[1];
                _emptyData.Disks = new Data.HardwareStructure.Disk[1];
                _emptyData.GPUs = new GPU[1];
                _emptyData.GridFanHub = null;
                _emptyData.HDDs = new Data.HardwareStructure.HDD[1];
                _emptyData.HuePlusLed = null;
                _emptyData.KrakenCooler = null;
                // This replaces the year-1 time set above, so the placeholder carries the moment
                // it was built.
                _emptyData.LastUpdateTime = DateTime.Now;
                _emptyData.MainBoard = new Data.HardwareStructure.MainBoard();
                _emptyData.MainBoard.Fans = new Fan[1];
                _emptyData.MainBoard.Temperature = new double[1] { -1 };
                _emptyData.NetStatus = new Network();
                _emptyData.RAM = new RAM();
                // The five RAM top-list slots start null and are filled in the RAM region below.
                _emptyData.RAM.RAMtop5 = new Top5[5];
                _emptyData.RAM.RamSlot = new Slot[1] {new Slot()
                     {
                        Capacity = -1,
                        Manufacturer = "N/A",
                        Type = "N/A"
                     } };
                #endregion

                #region CPU

                // Every CPU gets placeholder values and a single fan with speed -1. Its top-5
                // array is only allocated here and is filled by the loop that follows.
                for (int i = 0; i < _emptyData.CPUs.Length; i++)
                {
                    _emptyData.CPUs[i] = new CPU();
                    _emptyData.CPUs[i].Name = "N/A";
                    _emptyData.CPUs[i].Clock = -1;
                    _emptyData.CPUs[i].Load = -1;
                    _emptyData.CPUs[i].Temperature = -1;
                    _emptyData.CPUs[i].Power_Package = -1;
                    _emptyData.CPUs[i].MaxClock = -1;

                    _emptyData.CPUs[i].BusSpeed = "N/A";
                    _emptyData.CPUs[i].CodeName = "N/A";
                    _emptyData.CPUs[i].CoreVoltage = "N/A";
                    _emptyData.CPUs[i].ManufacturingProcess = "N/A";
                    _emptyData.CPUs[i].Multiplier = "N/A";
                    _emptyData.CPUs[i].Package = "N/A";
                    _emptyData.CPUs[i].ThermalDesignPower = "N/A";
                    _emptyData.CPUs[i].Fans = new Fan[1];
                    _emptyData.CPUs[i].Fans[0] = new Fan()
                    {
                        Speed = -1
                    };
                    _emptyData.CPUs[i].CPUtop5 = new Top5[5];
                }
                // Fills the top list of the first CPU only, which covers the whole array because
                // it was created with one element.
                for (int i = 0; i < 5; i++)
                {
                    _emptyData.CPUs[0].CPUtop5[i] = new Top5();
                    _emptyData.CPUs[0].CPUtop5[i].Name = "N/A";
                    _emptyData.CPUs[0].CPUtop5[i].Value = -1;
                }
                #endregion

                #region GPU
                for (int i = 0; i < _emptyData.GPUs.Length; i++)
                {
                    _emptyData.GPUs[i] = new GPU();
                    _emptyData.GPUs[i].Name = "N/A";
                    _emptyData.GPUs[i].CoreClock = -1;
                    _emptyData.GPUs[i].CoreLoad = -1;
                    _emptyData.GPUs[i].FanControl = -1;
                    _emptyData.GPUs[i].MemoryClock = -1;
                    _emptyData.GPUs[i].MemoryControlLoad = -1;
                    _emptyData.GPUs[i].MemoryLoad = -1;
                    _emptyData.GPUs[i].ShaderClock = -1;
                    _emptyData.GPUs[i].Temperature = -1;

                    _emptyData.GPUs[i].BiosVersion = "N/A";
                    _emptyData.GPUs[i].BooseCoreClock = -1;
                    _emptyData.GPUs[i].BusWidth = -1;
                    _emptyData.GPUs[i].CodeName = "N/A";
                    _emptyData.GPUs[i].DriverVersion = "N/A";
                    _emptyData.GPUs[i].GpuAppName = "N/A";
                    _emptyData.GPUs[i].Manufacturer = "N/A";
                    _emptyData.GPUs[i].MaxCoreClock = -1;
                    _emptyData.GPUs[i].MaxMemoryCock = -1;
                    _emptyData.GPUs[i].MemoryBandwidth = -1;
                    _emptyData.GPUs[i].MemorySize = -1;
                    _emptyData.GPUs[i].MemoryType = "N/A";
                    _emptyData.GPUs[i].PixelRate = -1;
                    _emptyData.GPUs[i].ReferenceName = "N/A";
                    _emptyData.GPUs[i].Shaders = -1;
                    _emptyData.GPUs[i].TDP = -1;
                    _emptyData.GPUs[i].Technology = "N/A";
                    _emptyData.GPUs[i].TextureRate = -1;
                    _emptyData.GPUs[i].VideoEngineLoad = -1;
                    _emptyData.GPUs[i].GpuFan = new Fan[1];
                    for (int j = 0; j < _emptyData.GPUs[i].GpuFan.Length; j++)
                    {
                        _emptyData.GPUs[i].GpuFan[0] = new Fan();
                        _emptyData.GPUs[i].GpuFan[j].Speed = -1;
                    }
                }
                #endregion

                #region HDD
                for (int i = 0; i < _emptyData.HDDs.Length; i++)
                {
                    _emptyData.HDDs[i] = new Data.HardwareStructure.HDD();
                    _emptyData.HDDs[i].Name = "N/A";
                    // Unlike the other HDD readings, total space is set to 0 rather than -1.
                    _emptyData.HDDs[i].TotalSpace = 0;
                    _emptyData.HDDs[i].Temperature = -1;
                    _emptyData.HDDs[i].UsedSpace = -1;
                }
                #endregion

                #region Disks
                for (int i = 0; i < _emptyData.Disks.Length; i++)
                {
                    _emptyData.Disks[i] = new Data.HardwareStructure.Disk();
                    _emptyData.Disks[i].DiskName = "N/A";
                    _emptyData.Disks[i].TotalGB = -1;
                    _emptyData.Disks[i].UsedSpace = -1;
                    // Each disk gets an empty process list instead of null, so code that iterates
                    // DiskProcess sees zero entries.
                    _emptyData.Disks[i].DiskProcess = new List<DiskDataReportArgs>();
                }
                #endregion

                #region MainBoard
                // The temperature array has one element, so this loop runs once, and the name and
                // BIOS texts are set on that single pass.
                for (int i = 0; i < _emptyData.MainBoard.Temperature.Length; i++)
                {
                    _emptyData.MainBoard.Name = "N/A";
                    _emptyData.MainBoard.VBat = 0;
                    _emptyData.MainBoard.Temperature[i] = -1;
                    _emptyData.MainBoard.BIOSDate = "N/A";
                    _emptyData.MainBoard.BIOSVendor = "N/A";
                    _emptyData.MainBoard.BIOSVersion = "N/A";
                    _emptyData.MainBoard.ChipSet = "N/A";
                    _emptyData.MainBoard.SouthBridge = "N/A";
                }
                for (int i = 0; i < _emptyData.MainBoard.Fans.Length; i++)
                {
                    _emptyData.MainBoard.Fans[i] = new Fan();
                    _emptyData.MainBoard.Fans[i].Speed = -1;
                }
                #endregion

                #region RAM
                // The RAM totals use 0, while the top-5 entries below use "N/A" and -1.
                _emptyData.RAM.AvailableMemory = 0;
                _emptyData.RAM.Load = 0;
                _emptyData.RAM.UsedMemory = 0;
                for (int i = 0; i < _emptyData.RAM.RAMtop5.Length; i++)
                {
                    _emptyData.RAM.RAMtop5[i] = new Top5();
                    _emptyData.RAM.RAMtop5[i].Name = "N/A";
                    _emptyData.RAM.RAMtop5[i].Value = -1;
                }
                #endregion

                #region NetStatus
                // Speeds of -1 mark missing network readings; the per-process list is created
                // empty.
                _emptyData.NetStatus.Download = -1;
                _emptyData.NetStatus.Upload = -1;
                _emptyData.NetStatus.NetUseOfCpuProcess = new List<TcpDataReportArgs>(1);
                foreach(var item in _emptyData.NetStatus.NetUseOfCpuProcess)
                {
                    item.ImageName = "N/A";
                }
                #endregion
            }
            catch(Exception e)
            {
                ErrorXMLProcess.ExceptionProcess(e);
            }

            return _emptyData;
        }
    }
}
