/*
 * Hands out one shared cloud storage provider, created as an AzureCloud on the first read of
 * Provider and reused after that. IsHardwareUpdate forwards a static AzureCloud flag and works
 * whether or not Provider has been read.
 */
using CAMV2.Core.XMLRecord;

namespace CAMV2.Hardware.Detect
{
    public static class CloudStorageService
    {
        /// <summary>
        /// Gets the data provider.
        /// </summary>
        /// <value>
        /// The data provider.
        /// </value>
        public static ICloudStorageProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    Initialize();
                }
               
                return _provider;
            }
        }

        public static bool IsHardwareUpdate
        {
            get { return AzureCloud.IsAzureUpdate; }
        }

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        private static void Initialize()
        {
            _provider = new AzureCloud(); 
        }

        /// <summary>
        /// Stays null until Provider is first read.
        /// </summary>
        private static ICloudStorageProvider _provider = null;
    }
}
