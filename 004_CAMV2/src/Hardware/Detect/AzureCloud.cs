using System;

namespace CAMV2.Hardware.Detect
{
    public class AzureCloud : ICloudStorageProvider
    {
        public static bool IsAzureUpdate = false;

        public static bool IsComputersRecordChange(string mailAddress)
        {
            throw new NotImplementedException();
        }

        public static void UploadComponentSettings<T>(T settings, string hostName, string component, string updateDate)
        {
            throw new NotImplementedException();
        }

        public void UploadCloudBlobByDay(HardwareDetector.Computer computer, ref string lastUploadDay)
        {
            throw new NotImplementedException();
        }

        public void UploadCloudBlobByHour(HardwareDetector.Computer computer, ref string lastUploadDay)
        {
            throw new NotImplementedException();
        }

        public void UploadProfileTable(HardwareDetector.Computer computer, string partitiokey, string rowkey)
        {
            throw new NotImplementedException();
        }
    }
}
