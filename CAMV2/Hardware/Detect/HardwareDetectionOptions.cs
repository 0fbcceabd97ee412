/*
 * Keeps one static TopApp flag that every caller in the process shares; it reads true until set.
 */
namespace CAMV2.Hardware.Detect
{
    public static class HardwareDetectionOptions
    {
        private static bool _topApp = true;

        public static bool TopApp
        {
            get { return HardwareDetectionOptions._topApp; }
            set { HardwareDetectionOptions._topApp = value; }
        }
    }
}
