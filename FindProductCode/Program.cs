/*
 * Builds uninstall commands for registry entries that match one product name and one publisher,
 * then types each command into a hidden cmd.exe through its redirected standard input. The full
 * list is built before the shell starts.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

using System.Diagnostics;
using System.Threading;


namespace FindProductCode
{
    class Program
    {
        public static List<string> GetCAMUninstallString()
        {
            const string UninstallRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            List<string> slist = new List<string>();

            using (RegistryKey uninstallRegistryKey = Registry.LocalMachine.OpenSubKey(UninstallRegistryPath))
            {
                foreach (string subkeyName in uninstallRegistryKey.GetSubKeyNames())
                {
                    using (RegistryKey productKey = uninstallRegistryKey.OpenSubKey(subkeyName))
                    {
                        try
                        {
                            // If a subkey lacks DisplayName or Publisher, GetValue returns null,
                            // ToString throws, and the catch skips that entry.
                            if (productKey.GetValue("DisplayName").ToString().Equals("CAMV2.0beta"))
                            {
                                // The install switch is swapped for an uninstall switch and quiet
                                // flags are added, so "MsiExec.exe /I{X}" becomes "MsiExec.exe  /x
                                // {X} /q /norestart".
                                if (productKey.GetValue("Publisher").ToString().Equals("GARVANOR"))
                                    slist.Add(productKey.GetValue("UninstallString").ToString().Replace("/I", " /x ") + " /q /norestart");
                            } 
                        }
                        catch (Exception) { continue; }                    
                    }
                }
            }
            return slist;
        }

        

        static void Main(string[] args)
        {

            List<String> s = GetCAMUninstallString();
            
            Process p = new Process();

            p.StartInfo.FileName = "cmd.exe";

            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;

            p.Start();
            foreach (string ss in s)
            {
                p.StandardInput.WriteLine(ss);
                // Each command is written without waiting for the previous one to finish; the
                // pause only spaces them out.
                Thread.Sleep(500);
                
            }
            // After this last pause Main returns without waiting for cmd.exe to exit.
            Thread.Sleep(500);

        }
    }
}
