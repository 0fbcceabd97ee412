using System;
using System.Collections.Generic;
using System.IO;
using CAMV2.Hardware;

namespace CAMV2.Tests
{
    /// <summary>
    /// A test class that runs the project's code in this process: while a test runs the current
    /// folder is GlobalSettings.BasePath (the record loaders need it), the test has a temporary
    /// folder of its own, and the stand-in settings it sets are cleared afterwards.
    /// </summary>
    public abstract class BasePathTest : IDisposable
    {
        private readonly string _oldDir = Environment.CurrentDirectory;
        private readonly List<string> _settings = new List<string>();
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "camv2-test-" + Guid.NewGuid().ToString("N"));

        protected BasePathTest()
        {
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = GlobalSettings.BasePath;
        }

        /// <summary>
        /// Sets an environment setting of a stand-in until the test ends.
        /// </summary>
        protected void SetSetting(string name, string value)
        {
            _settings.Add(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _oldDir;
            foreach (string name in _settings)
                Environment.SetEnvironmentVariable(name, null);
            Directory.Delete(_folder, true);
        }
    }
}
