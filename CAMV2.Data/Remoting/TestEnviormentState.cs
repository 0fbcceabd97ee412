/*
 * Process-wide switches, held in static fields, for suspending hardware, grid and Kraken updates
 * and for signalling readiness for a test.
 */
namespace CAMV2.Data.Remoting
{
    /// <summary>
    /// Being static, these values are shared by every caller in the process. All start false and
    /// keep whatever was last written, and reads and writes go straight to the fields without
    /// locking.
    /// </summary>
    public static class TestEnviormentState
    {
        private static bool _suspendHardwareUpdate;
        private static bool _suspendGridUpdate;
        private static bool _suspendKrakenUpdate;
        private static bool _isReadyForTest;

        public static bool SuspendHardwareUpdate
        {
            get => _suspendHardwareUpdate;
            set => _suspendHardwareUpdate = value;
        }

        public static bool SuspendGridUpdate
        {
            get => _suspendGridUpdate;
            set => _suspendGridUpdate = value;
        }

        public static bool SuspendKrakenUpdate
        {
            get => _suspendKrakenUpdate;
            set => _suspendKrakenUpdate = value;
        }

        public static bool IsReadyForTest { get => _isReadyForTest; set => _isReadyForTest = value; }
    }
}
