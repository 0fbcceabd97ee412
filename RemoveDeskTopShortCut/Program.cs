/*
 * Deletes a fixed-name shortcut from the current user's desktop, the parent of the working
 * directory and the all-users desktop, in that order. An exception stops the remaining deletes and
 * is silently swallowed.
 */
using System;
namespace RemoveDeskTopShortCut
{
    public class Program
    {
        public const string CamShortCutName = "CAM.lnk";

        public static void Main(string[] args)
        {
            try
            {
                string desktopShortCutPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string allUsersDesktopShortCutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

                // The literal backslash join assumes Windows path separators.
                desktopShortCutPath = desktopShortCutPath + "\\" + CamShortCutName;
                allUsersDesktopShortCutPath = allUsersDesktopShortCutPath + "\\" + CamShortCutName;

                if (System.IO.File.Exists(desktopShortCutPath))
                {
                    System.IO.File.Delete(desktopShortCutPath);
                }
                // This relative path resolves against the current working directory, not the
                // executable's folder.
                if (System.IO.File.Exists("..\\" + CamShortCutName))
                {
                    System.IO.File.Delete("..\\" + CamShortCutName);
                }
                if (System.IO.File.Exists(allUsersDesktopShortCutPath))
                {
                    System.IO.File.Delete(allUsersDesktopShortCutPath);
                }
            }
            catch
            {
            }
        }

    }
}
