using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Slots of the count array that HardwareData.SaveHardwareData fills; each value is the
    /// matching HardwareStructure.Counts position. CPU, GPU and HDD per-device slots start at the
    /// *0 / *_Fan_Counts entries and go up by device index.
    /// </summary>
    public enum HardwareIndex
    {
        Mainboard_Temp_Counts = Counts.TempratureOfMBcount,
        Mainboard_Fan_Counts = Counts.FanOfMBcount,
        Cpu0_Counts = Counts.CPUcoreCount,
        Gpu_Counts = Counts.GPUcount,
        Gpu_Fan_Counts = Counts.GPUfanCount,
        Hdd_Counts = Counts.HDDcount,
        Hdd_Fan_Counts = Counts.FanOfHDDcount
    }
}
