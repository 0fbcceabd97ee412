using System;
using System.Runtime.InteropServices;

namespace CAMV2.Core.KrakenFunctions
{
    /// <summary>
    /// P/Invoke into the USBXpress driver library (SiUSBXp.dll) that the liquid cooler is reached
    /// through. Every call returns an SI_STATUS code: 0 is success.
    /// </summary>
    public static class KrakenAPI
    {
        private const string DllName = "SiUSBXp.dll";

        [DllImport(DllName)]
        public static extern int SI_GetNumDevices(ref uint lpdwNumDevices);

        [DllImport(DllName)]
        public static extern int SI_Open(uint dwDevice, ref IntPtr cyHandle);

        [DllImport(DllName)]
        public static extern int SI_Close(IntPtr cyHandle);

        [DllImport(DllName)]
        public static extern int SI_SetTimeouts(uint dwReadTimeout, uint dwWriteTimeout);

        [DllImport(DllName)]
        public static extern int SI_Write(IntPtr cyHandle, byte[] lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten, IntPtr o);

        [DllImport(DllName)]
        public static extern int SI_Read(IntPtr cyHandle, byte[] lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned, IntPtr o);

        [DllImport(DllName)]
        public static extern int SI_CheckRXQueue(IntPtr cyHandle, ref uint lpdwNumBytesInQueue, ref uint lpdwQueueStatus);
    }
}
