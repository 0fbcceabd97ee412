using System;

namespace CAMV2.Hardware.Detect
{
    public static class CAMDataAPIService
    {
        public static string GetClientIP()
        {
            throw new NotImplementedException();
        }
    }
}
