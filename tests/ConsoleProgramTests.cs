/*
 * Both test classes change state that the whole process shares: the current folder, environment
 * variables and the Mono registry path. For that reason the assembly attribute runs tests one at a
 * time. ShortCutTests runs each shortcut-removal program twice in a temporary folder layout and
 * checks which files are gone. FindProductCodeTests seeds a private registry with uninstall
 * entries, checks which entry GetCAMUninstallString keeps, and runs the program's entry point with
 * a stub shell on PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CAMV2.Tests
{
    public class ShortCutTests
    {
        /// <summary>
        /// The layout is a temporary root holding Desktop and work folders. The named shortcut is
        /// placed on Desktop, in root (the parent of work) and on the all-users desktop. other.lnk
        /// in root shows that only the named file is removed.
        /// </summary>
        private static void RunInFolders(string name, Action main)
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string desktop = Path.Combine(root, "Desktop"), work = Path.Combine(root, "work");
            Directory.CreateDirectory(desktop);
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(desktop, name), "");
            File.WriteAllText(Path.Combine(root, name), "");
            File.WriteAllText(Path.Combine(root, "other.lnk"), "");
            // The all-users desktop, joined as the programs join it (under Mono the folder is "").
            string allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + "\\" + name;
            File.WriteAllText(allUsers, "");
            string oldDir = Environment.CurrentDirectory;
            // XDG_DESKTOP_DIR points the user desktop at the temporary Desktop folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                // With work as the current folder, root is its parent. The second run finds
                // nothing left, and it fails the test if it throws.
                Environment.CurrentDirectory = work;
                main();
                main();
            }
            finally
            {
                // The current folder and the variable are restored even when main throws.
                Environment.CurrentDirectory = oldDir;
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            }
            Assert.False(File.Exists(Path.Combine(desktop, name)));
            Assert.False(File.Exists(Path.Combine(root, name)));
            Assert.True(File.Exists(Path.Combine(root, "other.lnk")));
            Assert.False(File.Exists(allUsers));
        }

        [Fact]
        public void RemoveV2ShortCutDeletesDesktopAllUsersAndParentCopies()
        {
            RunInFolders("CAMV2.lnk", () => RemoveV2DeskTopShortCut.Program.Main(new string[0]));
        }

        [Fact]
        public void RemoveShortCutDeletesDesktopAllUsersAndParentCopies()
        {
            RunInFolders("CAM.lnk", () => RemoveDeskTopShortCut.Program.Main(new string[0]));
        }
    }

    public class FindProductCodeTests
    {
        /// <summary>
        /// All entries are created under this key of the local-machine hive.
        /// </summary>
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        static FindProductCodeTests()
        {
            string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            // The static constructor sets MONO_REGISTRY_PATH to a fresh folder before any test
            // touches the registry, so the entries go into a private registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            // Only the first entry has a display name, the same publisher as the others, and an
            // uninstall string. Each of the other three lacks one of these or has a different
            // publisher.
            AddEntry("{11111111-AAAA}", "CAMV2.0beta", "GARVANOR", "MsiExec.exe /I{11111111-AAAA}");
            AddEntry("{22222222-BBBB}", "CAMV2.0beta", "Someone Else", "MsiExec.exe /I{22222222-BBBB}");
            AddEntry("{33333333-CCCC}", "CAMV2.0beta", "GARVANOR", null);
            AddEntry("{44444444-DDDD}", null, "GARVANOR", "MsiExec.exe /I{44444444-DDDD}");
        }

        private static void AddEntry(string key, string name, string publisher, string uninstall)
        {
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(Uninstall + key))
            {
                if (name != null) entry.SetValue("DisplayName", name);
                if (publisher != null) entry.SetValue("Publisher", publisher);
                if (uninstall != null) entry.SetValue("UninstallString", uninstall);
            }
        }

        [Fact]
        public void OnlyCompleteEntriesOfTheOldVersionAreKept()
        {
            // The kept entry's "MsiExec.exe /I{11111111-AAAA}" is expected to come back as this
            // silent removal command, with its double space.
            Assert.Equal(new[] { "MsiExec.exe  /x {11111111-AAAA} /q /norestart" }, FindProductCode.Program.GetCAMUninstallString());
        }

        [Fact]
        public void MainFeedsEachUninstallCommandToTheShell()
        {
            // The stub shell folder is found four levels above the test output folder.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/cmd"));
            string log = Path.GetTempFileName();
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            // ':' is the Unix separator. The stub folder comes first, so it wins over any real
            // shell.
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + oldPath);
            Environment.SetEnvironmentVariable("CMD_STUB_LOG", log);
            try
            {
                // Main is reached through the assembly's entry point by reflection.
                typeof(FindProductCode.Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }
            // The log is polled for up to 5 s, since the stub may write it after Main has
            // returned.
            Stopwatch wait = Stopwatch.StartNew();
            while (File.ReadAllText(log) == "" && wait.ElapsedMilliseconds < 5000)
                Thread.Sleep(100);
            Assert.Equal(new[] { "MsiExec.exe  /x {11111111-AAAA} /q /norestart" }, File.ReadAllLines(log));
        }
    }
}
