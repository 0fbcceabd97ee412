using System;

namespace AzureGPUDB
{
    public static class NVIDIAGpuDBHelper
    {
        public static string GetVendor(string vendorCode)
        {
            throw new NotImplementedException();
        }

        public static NVIDIAGPU GetGPUInfo(string name)
        {
            throw new NotImplementedException();
        }
    }

    public static class AMDGpuDBHelper
    {
        public static AMDGPU GetGPUInfo(string vendorId, string name)
        {
            throw new NotImplementedException();
        }
    }
}
