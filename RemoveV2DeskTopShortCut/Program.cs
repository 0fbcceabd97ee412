/*
 * Deletes the CamShortCutName file from the current user's desktop, the parent of the working
 * directory and the all-users desktop, in that order, skipping any that don't exist.
 */
using System;
using System.IO;

namespace RemoveV2DeskTopShortCut {
    class Program {
        public const string CamShortCutName = "CAMV2.lnk";
        public static void Main(string[] args) {
            try {
                string desktopShortCutPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string allUsersDesktopShortCutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                desktopShortCutPath += "\\" + CamShortCutName;
                allUsersDesktopShortCutPath += "\\" + CamShortCutName;
                // An exception from any check or delete skips the remaining steps, because the
                // empty catch swallows it.
                if (File.Exists(desktopShortCutPath))
                    File.Delete(desktopShortCutPath);
                // This relative path resolves against the process's current working directory, not
                // the executable's folder.
                if (File.Exists(".." + "\\" + CamShortCutName))
                    File.Delete(".." + "\\" + CamShortCutName);
                if (File.Exists(allUsersDesktopShortCutPath))
                    File.Delete(allUsersDesktopShortCutPath);
            } catch {
                // Something went wrong. Bummer! Time to die.
            }
        }
    }
}
