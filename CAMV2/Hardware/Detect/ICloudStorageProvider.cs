/*
 * Declares the contract for uploading HardwareDetector.Computer data, where implementers get the
 * last upload day by reference and may update it. It also declares delegates for new, closed and
 * updated processes.
 */
namespace CAMV2.Hardware.Detect
{
    public interface ICloudStorageProvider
    {
        void UploadCloudBlobByDay(HardwareDetector.Computer computer, ref string lastUploadDay);
        void UploadCloudBlobByHour(HardwareDetector.Computer computer, ref string lastUploadDay);
        void UploadProfileTable(HardwareDetector.Computer computer, string partitiokey, string rowkey);
    }

    public delegate void NewProcessEvent(ProcessInfo TempProcess);
    public delegate void ProcessCloseEvent(ProcessInfo TempProcess);
    public delegate void ProcessUpdateEvent(ProcessInfo TempProcess);
}
