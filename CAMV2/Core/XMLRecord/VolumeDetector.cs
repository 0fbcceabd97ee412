/*
 * Samples the peak level of the default console playback device and stores it as a percentage in
 * static fields. GetDefaultRenderDevice returns a device that the caller must dispose. The
 * sampling method reads the meter once per call and clears ZeroVolumeCounter whenever the level is
 * nonzero.
 */
using CSCore.CoreAudioAPI;
using CSCore;

namespace CAMV2.Core.XMLRecord
{
    using System;

    public class VolumeDetector
    {
        public static double VolumePercent = 0;
        public static int ZeroVolumeCounter=0;

        public static MMDevice GetDefaultRenderDevice()
        {
            using (var deviceEnumerator = new MMDeviceEnumerator())
            {
                
                return deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            }
        }
        public static void CanGetAudioMeterInformationPeakValue()
        {
            using (var defaultDevice = GetDefaultRenderDevice())
            {
                using (var audioMeterInformation = AudioMeterInformation.FromDevice(defaultDevice))
                {
                    // A peak of 0.456 rounds to 0.46 and becomes about 46. Any peak under 0.005
                    // rounds to 0, which leaves the counter unchanged.
                    VolumePercent = Math.Round(audioMeterInformation.PeakValue, 2) * 100;
                    if (VolumePercent != 0)
                        ZeroVolumeCounter = 0;
                }
            }
        }
    }
}
