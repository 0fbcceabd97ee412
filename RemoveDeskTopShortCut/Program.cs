using System;
namespace RemoveDeskTopShortCut
{
    public class Program
    {
        public const string CamShortCutName = "CAM.lnk";

        public static void Main(string[] args)
        {
            // Every error, such as a locked shortcut, is swallowed, so removal or update never
            // sees a failure.
            try
            {
                string path2;
                path2 = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string path3 = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

                path2 = path2 + "\\" + CamShortCutName;
                path3 = path3 + "\\" + CamShortCutName;

                if (System.IO.File.Exists(path2))
                {
                    System.IO.File.Delete(path2);
                }
                // This relative path resolves against the current working directory, not the
                // executable's folder, so the caller's start folder decides which file goes.
                if (System.IO.File.Exists("..\\" + CamShortCutName))
                {
                    System.IO.File.Delete("..\\" + CamShortCutName);
                }
                if (System.IO.File.Exists(path3))
                {
                    System.IO.File.Delete(path3);
                }
            }
            catch
            {
            }
        }

    }
}
