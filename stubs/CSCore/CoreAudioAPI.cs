// Stand-in for the CSCore audio library (not served): only the members VolumeDetector calls.
// The default playback device's peak level is read from a text file a tester edits, whose path is
// the environment variable CAMV2_SOUND_LEVEL_FILE (default "soundlevel.txt" in the current folder).
// The file holds one number from 0 to 1; a missing or unreadable file reads as silence (0).
using System;
using System.Globalization;
using System.IO;

namespace CSCore
{
    /// <summary>
    /// Direction of an audio endpoint.
    /// </summary>
    public enum DataFlow
    {
        Render,
        Capture
    }

    /// <summary>
    /// Role an endpoint is the default for.
    /// </summary>
    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }
}

namespace CSCore.CoreAudioAPI
{
    public class MMDeviceEnumerator : IDisposable
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return new MMDevice();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The default playback device.
    /// </summary>
    public class MMDevice : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class AudioMeterInformation : IDisposable
    {
        public static AudioMeterInformation FromDevice(MMDevice device)
        {
            return new AudioMeterInformation();
        }

        /// <summary>
        /// Peak level from 0 to 1, read from the sound level file at each call.
        /// </summary>
        public float PeakValue
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("CAMV2_SOUND_LEVEL_FILE") ?? "soundlevel.txt";
                float level;
                try
                {
                    if (float.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out level))
                        return Math.Max(0, Math.Min(1, level));
                }
                catch (IOException)
                {
                }
                return 0;
            }
        }

        public void Dispose()
        {
        }
    }
}
