using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace CAMV2.Tests
{
    /// <summary>
    /// A test that starts the server program: it runs only where build-and-test.sh has put the
    /// whole test run in a network namespace of its own with only loopback up, since the server
    /// announces itself to every local subnet.
    /// </summary>
    public sealed class ServerFactAttribute : FactAttribute
    {
        public ServerFactAttribute()
        {
            if (Environment.GetEnvironmentVariable("CAMV2_TEST_NETNS") == null)
                Skip = "needs a network namespace of its own: run ./build-and-test.sh as root";
        }
    }

    /// <summary>
    /// The server program started as the README says, from a copy of its build folder so that
    /// every test has its own record files, with the sensors file the test gives.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        public const string LocalUrl = "http://[::1]:9143/";
        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Process _process;

        public string Folder { get; }

        public ServerProcess(string sensors, IDictionary<string, string> environment = null, string[] arguments = null, Action<string> prepare = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "camv2-server-" + Guid.NewGuid().ToString("N"));
            string build = Path.Combine(RepositoryRoot, "CAMV2Core/bin/Debug/net48");
            foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Folder, file.Substring(build.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!file.EndsWith(".xml") && !file.EndsWith(".json"))
                    File.Copy(file, target);
            }
            File.WriteAllText(Path.Combine(Folder, "sensors.txt"), sensors);
            prepare?.Invoke(Folder);

            var start = new ProcessStartInfo("mono", "CAMV2Core.exe " + string.Join(" ", arguments ?? new string[0]))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["CAMV2_SENSORS_FILE"] = Path.Combine(Folder, "sensors.txt");
            foreach (var setting in environment ?? new Dictionary<string, string>())
                start.EnvironmentVariables[setting.Key] = setting.Value;
            _process = Process.Start(start);

            Stopwatch wait = Stopwatch.StartNew();
            while (wait.Elapsed < TimeSpan.FromSeconds(60))
            {
                try
                {
                    if (Get("lifetime") == "alive")
                        return;
                }
                catch (Exception)
                {
                    Assert.False(_process.HasExited, "the server ended during its start");
                    Thread.Sleep(500);
                }
            }
            throw new TimeoutException("the server did not answer /lifetime");
        }

        /// <summary>
        /// The hub proxy of ComputerHub on the connection, once the connection has started.
        /// </summary>
        public static IHubProxy Connect(HubConnection connection)
        {
            IHubProxy hub = connection.CreateHubProxy("ComputerHub");
            connection.Start().Wait();
            return hub;
        }

        public static string Get(string path)
        {
            return Http.GetStringAsync(LocalUrl + path).Result;
        }

        /// <summary>
        /// Ends the server the way its users do, with Enter, and removes its folder.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _process.StandardInput.WriteLine();
                if (!_process.WaitForExit(5000))
                    _process.Kill();
                _process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
