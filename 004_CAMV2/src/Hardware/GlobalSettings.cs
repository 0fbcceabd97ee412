using System.Reflection;
namespace CAMV2.Hardware
{
    public static class GlobalSettings
    {
        private static int _maxLogRecordSize = 200;
        /// <summary>
        /// Folder of the entry assembly, cut at the last backslash, so no trailing separator.
        /// </summary>
        private static string _basePath = Assembly.GetEntryAssembly().Location.Substring(0, Assembly.GetEntryAssembly().Location.LastIndexOf("\\"));

        public static int MaxLogRecordSize
        {
            get { return _maxLogRecordSize; }
        }

        public static string BasePath
        {
            get { return _basePath; }
        }
    }
}
