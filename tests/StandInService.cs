using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace CAMV2.Tests
{
    /// <summary>
    /// The service stand-in program (stubs/ServiceStandIn) on the localhost port that the tests'
    /// App.config names, started with the accounts and PCs a test gives; Dispose ends it.
    /// </summary>
    public sealed class StandInService : IDisposable
    {
        public const string Url = "http://127.0.0.1:9150/";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Process _process;
        private readonly string _file = Path.GetTempFileName();

        public StandInService(string state)
        {
            File.WriteAllText(_file, state);
            string exe = Path.Combine(ServerProcess.RepositoryRoot, "stubs/ServiceStandIn/bin/Debug/net48/ServiceStandIn.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 9150 \"" + _file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // It writes one line once it listens, and none if the port is taken.
            if (_process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("the stand-in did not start (port 9150 taken?)");
        }

        public static string Get(string path)
        {
            return Http.GetStringAsync(Url + path).Result;
        }

        public JObject State()
        {
            return JObject.Parse(Get("standin/state"));
        }

        /// <summary>The stand-in's state once it meets the condition; throws after 30 seconds.</summary>
        public JObject WaitFor(Func<JObject, bool> condition)
        {
            Stopwatch wait = Stopwatch.StartNew();
            JObject state = null;
            while (true)
            {
                try
                {
                    state = State();
                    if (condition(state))
                        return state;
                }
                catch (AggregateException) when (!_process.HasExited)
                {
                }
                if (wait.Elapsed > TimeSpan.FromSeconds(30))
                    throw new TimeoutException("the stand-in did not reach the expected state: " + state);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// For ServerProcess's prepare: each setting of the copied server's CAMV2Core.exe.config that
        /// the tests' own App.config holds takes the tests' value.
        /// </summary>
        public static void PointServerAtStandIn(string folder)
        {
            string config = Path.Combine(folder, "CAMV2Core.exe.config");
            XDocument document = XDocument.Load(config);
            foreach (XElement setting in document.Root.Element("appSettings").Elements("add"))
            {
                string value = ConfigurationManager.AppSettings[(string)setting.Attribute("key")];
                if (value != null)
                    setting.SetAttributeValue("value", value);
            }
            document.Save(config);
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.WriteLine();
                if (!_process.WaitForExit(5000))
                    _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            File.Delete(_file);
        }
    }
}
