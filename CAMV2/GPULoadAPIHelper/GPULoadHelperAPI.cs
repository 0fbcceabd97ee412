/*
 * Wraps a native GPU-load library: on first use of the class the library is copied from this
 * assembly's embedded resources to GPULoadAPI.dll in the working directory, Initialize passes
 * display-adapter device paths found through WMI to NativeAPI, and IsGPUProcess queries a process
 * by id.
 */
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System;

namespace GPULoadAPIHelper {
    public static class GPULoadHelperAPI {

        /// <summary>
        /// Runs once, before any member is first used; the resource name is matched with
        /// backslashes read as dots, and an IOException while writing is ignored.
        /// </summary>
        static GPULoadHelperAPI() {
            string[] assemblies = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            byte[] asm = null;
            for(int i = 0; i < assemblies.Length; ++i)
                if(assemblies[i].Replace('\\', '.') == "CAMV2.Hardware.Detect.GPULoadAPI.dll")
                    using(Stream asmStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblies[i])) {
                        asm = new byte[asmStream.Length];
                        asmStream.Read(asm, 0, asm.Length);
                    }
            if(asm == null)
                ;
            else {
                try {
                    using(FileStream stream = new FileStream("GPULoadAPI.dll", FileMode.Create)) {
                        stream.Write(asm, 0, asm.Length);
                        stream.Flush();
                    }
                }
                catch(IOException) { }
            }
        }

        public static bool Initialize() {
            List<string> devList = new List<string>();

            using(var videoSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController"))
            using(ManagementObjectCollection videoControllers = videoSearcher.Get()) {
                foreach(ManagementObject obj in videoControllers) {
                    // Each PNPDeviceID becomes a device path: a \\?\ prefix, backslashes turned
                    // into #, and a fixed interface suffix, so PCI\A\B becomes \\?\PCI#A#B#{...}.
                    string devPath = @"\\?\" + obj["PNPDeviceID"].ToString().Replace(@"\", @"#") + "#{1ca05180-a699-450a-9a0c-de4fbe3ddd89}";
                    devList.Add(devPath);
                }
            }

            // With more than two adapters only the first two are passed; with none there is
            // nothing to initialize. A nonzero native result is success.
            if(devList.Count == 0)
                return false;
            else if(devList.Count == 1)
                return NativeAPI.Initialize(devList[0]) != 0;
            else
                return NativeAPI.Initialize2(devList[0], devList[1]) != 0;
        }

        /// <summary>
        /// Positive native results pass through; zero and negative ones become -1.
        /// </summary>
        public static long IsGPUProcess(int processId) {
            long result = NativeAPI.IsGPUProcess(processId);
            
            if(result > 0)
                return result;
            else
                return -1;
        }
    }
}
