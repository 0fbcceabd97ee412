using System.Reflection;
namespace CAMV2.Hardware
{
    public static class GlobalSettings
    {
        private static int _maxLogRecordSize = 200;
        /// <summary>
        /// Folder of the entry assembly, with no trailing separator.
        /// </summary>
        private static string _basePath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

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
