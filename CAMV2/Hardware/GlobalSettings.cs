using System.Reflection;
namespace CAMV2.Hardware
{
    public static class GlobalSettings
    {
        private static int _maxLogRecordSize = 200;
        /// <summary>
        /// Folder of the entry assembly, with no trailing separator; in an application domain
        /// without one (a test runner's), the domain's base folder.
        /// </summary>
        private static string _basePath = Assembly.GetEntryAssembly() != null
            ? System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)
            : System.IO.Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar);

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
