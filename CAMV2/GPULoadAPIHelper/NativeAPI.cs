/*
 * Declares P/Invoke entry points in GPULoadAPI.dll, which take device IDs as UTF-16 strings under
 * the cdecl convention. Initialize2 takes two IDs, and IsGPUProcess expects a 64-bit return value
 * for a given process ID.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace GPULoadAPIHelper
{
    static class NativeAPI  
    {
        #pragma warning disable 1591

        [DllImport("GPULoadAPI.dll",
            CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern int Initialize(string deviceID);

        [DllImport("GPULoadAPI.dll",
            CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern int Initialize2(string deviceID,string deviceID1);

        [DllImport("GPULoadAPI.dll",
            CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern long IsGPUProcess(int processId);

        #pragma warning restore 1591
    }

}
