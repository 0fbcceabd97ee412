/*
 * Drives the LED controller through its settings and checks the frames it writes, one text line
 * per frame, against the exact lines expected. The constructor points the serial layer and the
 * sound level at files in the test folder. In-process tests build a HuePlusControl over a
 * hand-made computer snapshot, while server tests pass the same environment to a started server
 * and push the setting through the ComputerHub hub. Setting builds one setting whose mode alone
 * changes between tests, and AudioFrame and Meter build the expected audio lines. Frames reads the
 * whole frames file, so each assertion compares every frame line in write order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using Microsoft.AspNet.SignalR.Client;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// The LED controller: HuePlusControl on the MyProtocol stand-in, with one controller
    /// "HuePlus" on COM4 (one stripe on channel 1, two on channel 2) whose written frames land in
    /// a frames file, and the sound level in a file of its own.
    /// </summary>
    public class LedTests : BasePathTest
    {
        private const string Readings = "COM4 | 01 01 | 01\nCOM4 | 01 02 | 02\n";

        public LedTests()
        {
            // The readings file must exist before the settings point at it, so that a control
            // built later in a test finds the controller's stripes described there.
            File.WriteAllText(Path.Combine(_folder, "readings.txt"), Readings);
            SetSetting("CAMV2_SERIAL_PRODUCTS", "HuePlus=COM4");
            SetSetting("CAMV2_SERIAL_FRAMES_FILE", Path.Combine(_folder, "frames.txt"));
            SetSetting("CAMV2_SERIAL_READINGS_FILE", Path.Combine(_folder, "readings.txt"));
            SetSetting("CAMV2_SOUND_LEVEL_FILE", Path.Combine(_folder, "soundlevel.txt"));
        }

        /// <summary>
        /// Copies the current values of the four names from the process environment, so a started
        /// server uses the same frames, readings and sound level files as this test. A name that is
        /// not set maps to null.
        /// </summary>
        private static Dictionary<string, string> SerialEnvironment()
        {
            return new[] { "CAMV2_SERIAL_PRODUCTS", "CAMV2_SERIAL_FRAMES_FILE", "CAMV2_SERIAL_READINGS_FILE", "CAMV2_SOUND_LEVEL_FILE" }
                .ToDictionary(name => name, name => Environment.GetEnvironmentVariable(name));
        }

        /// <summary>
        /// When nothing has been written yet the file may not exist, and an empty array lets the
        /// assertions compare against no frames instead of throwing.
        /// </summary>
        private string[] Frames()
        {
            string path = Path.Combine(_folder, "frames.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static ColorRGB Colour(int r, int g, int b)
        {
            // The casts keep only the low byte, so callers must stay within 0 to 255; the largest
            // gradient value used here is 240.
            return new ColorRGB { R = (byte)r, G = (byte)g, B = (byte)b };
        }

        private static PresetSettings Preset(params ColorRGB[] colours)
        {
            return new PresetSettings { ProfileName = "test", ColorThList = colours.ToList() };
        }

        /// <summary>
        /// One controller's setting: entry 0 in force for both channels, in the given mode.
        /// Smart modes step from blue (0,0,240) to red (240,0,0), 30 a step.
        /// </summary>
        private static HuePlusXmlStructure Setting(string mode)
        {
            // Nine steps, i from 0 to 8: (0,0,240), (30,0,210), … (240,0,0). The GPU preset gets
            // the same steps in reverse, from red to blue.
            var steps = Enumerable.Range(0, 9).Select(i => Colour(i * 30, 0, 240 - i * 30)).ToArray();
            return new HuePlusXmlStructure
            {
                IfChannelsSettingWork = new[] { true, false, false },
                ChannelModeProfileIndex = new[] { 0, 0, 0 },
                SelectedModeName = new[] { mode, mode, mode },
                Channel1OnOff = ConstStrings.On,
                Channel2OnOff = ConstStrings.On,
                Fixed = new List<PresetSettings> { Preset(Colour(255, 0, 0)) },
                Marquee = new List<PresetSettings> { new PresetSettings { ColorThList = new List<ColorRGB> { Colour(0, 0, 255) }, Speed = 2, Direction = 1, OptionByte = ConstStrings.EnableMarqueeComet, LedGroupSize = 3 } },
                Pulse = new List<PresetSettings> { Preset(Colour(1, 2, 3), Colour(4, 5, 6)) },
                SmartModeCpuTemp = new List<PresetSettings> { Preset(steps) },
                SmartModeGpuTemp = new List<PresetSettings> { Preset(steps.Reverse().ToArray()) },
                Audio = new List<AudioSettings> { new AudioSettings { PatternMode = ConstStrings.HuePlusAudioDefault2Mode, ColorThList = new List<ColorRGB> { Colour(255, 0, 0), Colour(255, 0, 0) } } },
                Custom = new List<HuePlusCustom>
                {
                    new HuePlusCustom
                    {
                        // Two colour sets of different lengths, two LEDs and then one, so the
                        // expected custom frames show that each set is written on its own line.
                        ColorThSets = new List<HuePlusCustomSet>
                        {
                            new HuePlusCustomSet { LedThR = new byte[] { 1, 2 }, LedThG = new byte[] { 3, 4 }, LedThB = new byte[] { 5, 6 } },
                            new HuePlusCustomSet { LedThR = new byte[] { 7 }, LedThG = new byte[] { 8 }, LedThB = new byte[] { 9 } }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Only the CPU and GPU readings are filled in; the GPU stays at 45 so that only the CPU
        /// temperature moves the smart colour.
        /// </summary>
        private static HardwareDetector.Computer Computer(double cpuTemperature)
        {
            var computer = new HardwareDetector.Computer();
            computer._aComputer.CPUs = new[] { new CPU { Temperature = cpuTemperature } };
            computer._aComputer.GPUs = new[] { new GPU { Temperature = 45 } };
            return computer;
        }

        /// <summary>
        /// Audio frame of a channel: the meter's LEDs (hex R G B each), the rest of the 40 dark.
        /// </summary>
        private static string AudioFrame(int channel, params string[] leds)
        {
            // Example: AudioFrame(1, Meter(2, "7F 00 00")) gives three lit LEDs followed by 37 "00
            // 00 00" entries. More than 40 LEDs makes the repeat count negative, and
            // Enumerable.Repeat throws.
            return "COM4 0" + channel + " FF 00 00 00 " + string.Join(" ", leds.Concat(Enumerable.Repeat("00 00 00", 40 - leds.Length)));
        }

        private static string[] Meter(int full, params string[] rest)
        {
            // full copies of full red, then the rest as given, for example one partly lit LED.
            return Enumerable.Repeat("FF 00 00", full).Concat(rest).ToArray();
        }

        [ServerFact]
        public void PresetReachesTheController()
        {
            using (new ServerProcess("", SerialEnvironment()))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                // Fixed mode with red as entry 0 is expected to give one frame per channel,
                // channel 1 first, each ending in the red FF 00 00.
                hub.Invoke("UpdateServerHuePlusSetting", new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusFixedMode) }, 1).Wait();

                Assert.Equal(new[] { "COM4 01 C0 00 00 00 00 FF 00 00", "COM4 02 C0 00 00 00 00 FF 00 00" }, Frames());
            }
        }

        [ServerFact]
        public void SmartCpuTemperatureModeChangesColourWithTheSensorsFile()
        {
            using (var server = new ServerProcess("CPU | Test CPU | Temperature | CPU Core #1 | 45\n", SerialEnvironment()))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                // Waits so the server has read the 45-degree sensors file before the smart setting
                // arrives, making the first frames come from 45 degrees.
                Thread.Sleep(1500);
                hub.Invoke("UpdateServerHuePlusSetting", new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusSmartCpuTemp) }, 1).Wait();
                // The new reading goes into the server's own folder, and the longer wait gives the
                // server time to read it and write the colour again.
                File.WriteAllText(Path.Combine(server.Folder, "sensors.txt"), "CPU | Test CPU | Temperature | CPU Core #1 | 75\n");
                Thread.Sleep(3500);

                // At 45 degrees the colour is (75,0,165), written as 4B 00 A5; at 75 it is half
                // way from (150,0,90) to (180,0,60), that is (165,0,75), written as A5 00 4B. Both
                // channels get a frame at each temperature.
                Assert.Equal(new[]
                {
                    "COM4 01 C0 00 00 00 00 4B 00 A5", "COM4 02 C0 00 00 00 00 4B 00 A5",
                    "COM4 01 C0 00 00 00 00 A5 00 4B", "COM4 02 C0 00 00 00 00 A5 00 4B"
                }, Frames());
            }
        }

        [ServerFact]
        public void AudioFramesFollowTheSoundLevelFile()
        {
            string level = Path.Combine(_folder, "soundlevel.txt");
            File.WriteAllText(level, "0.25");
            using (new ServerProcess("", SerialEnvironment()))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                connection.Start().Wait();
                hub.Invoke("UpdateServerHuePlusSetting", new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusAudioMode) }, 1).Wait();
                Thread.Sleep(500);
                // The audio mode keeps writing frames, so the test takes the latest channel 1
                // line. Level 0.25 is expected as two full LEDs and a third at 7F.
                Assert.Equal(AudioFrame(1, Meter(2, "7F 00 00")), Frames().Last(a => a.StartsWith("COM4 01")));

                File.WriteAllText(level, "0.45");
                Thread.Sleep(500);
                // Raising the level by 0.20 adds two more full LEDs, four in all, with the fifth
                // at 7F.
                Assert.Equal(AudioFrame(1, Meter(4, "7F 00 00")), Frames().Last(a => a.StartsWith("COM4 01")));
            }
        }

        [Fact]
        public void PresetFrameCarriesItsModeCodeOptionsAndColours()
        {
            new HuePlusControl(Computer(45)).SetAllHuePlusSettings(new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusMarqueeMode) }, 1);

            // After the mode code, 02, 01 and 03 are the speed, direction and group size from
            // Setting's marquee preset, and the last three bytes are its blue colour.
            Assert.Equal(new[] { "COM4 01 C4 02 01 80 03 00 00 FF", "COM4 02 C4 02 01 80 03 00 00 FF" }, Frames());
        }

        [Fact]
        public void ChannelTakesItsOwnSettingOnlyWhenEntryZeroIsNotInForceAndOffDarkensIt()
        {
            var control = new HuePlusControl(Computer(45));
            HuePlusXmlStructure setting = Setting(ConstStrings.HuePlusFixedMode);
            // Entry 0 is no longer in force, but entry 2 is. Channel 2 is expected to take its own
            // pulse entry, while channel 1, whose entry 1 is not in force, still shows entry 0's
            // fixed red.
            setting.IfChannelsSettingWork = new[] { false, false, true };
            setting.SelectedModeName = new[] { ConstStrings.HuePlusFixedMode, ConstStrings.HuePlusMarqueeMode, ConstStrings.HuePlusPulseMode };
            control.SetAllHuePlusSettings(new List<HuePlusXmlStructure> { setting }, 1);
            // The same setting object is changed and sent again. Switching channel 2 off is
            // expected to give a fixed-mode frame with colour 00 00 00, while channel 1 is written
            // red again.
            setting.Channel2OnOff = ConstStrings.Off;
            control.SetAllHuePlusSettings(new List<HuePlusXmlStructure> { setting }, 1);

            Assert.Equal(new[]
            {
                "COM4 01 C0 00 00 00 00 FF 00 00", "COM4 02 C9 00 00 00 00 01 02 03 04 05 06",
                "COM4 01 C0 00 00 00 00 FF 00 00", "COM4 02 C0 00 00 00 00 00 00 00"
            }, Frames());
        }

        [Fact]
        public void CustomWritesEachColourSetLedByLed()
        {
            new HuePlusControl(Computer(45)).SetAllHuePlusSettings(new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusCustomMode) }, 1);

            // Each colour set gives one frame per channel, with each LED's R, G and B side by
            // side. Set one, R {1,2} G {3,4} B {5,6}, becomes 01 03 05 02 04 06. Channel 1 gets
            // both sets before channel 2.
            Assert.Equal(new[]
            {
                "COM4 01 FF 00 00 00 01 03 05 02 04 06", "COM4 01 FF 00 00 00 07 08 09",
                "COM4 02 FF 00 00 00 01 03 05 02 04 06", "COM4 02 FF 00 00 00 07 08 09"
            }, Frames());
        }

        [Fact]
        public void SmartColourIsTheGradientStepOfTheTemperatureWrittenOnChange()
        {
            HardwareDetector.Computer computer = Computer(45);
            var control = new HuePlusControl(computer);
            HuePlusXmlStructure setting = Setting(ConstStrings.HuePlusSmartCpuTemp);
            control.SetAllHuePlusSettings(new List<HuePlusXmlStructure> { setting }, 1);
            // At an unchanged temperature this call adds no frame to the expectation, so a colour
            // is written only when it changes.
            control.SetSmartModeLight(setting, 0, 1);
            computer._aComputer.CPUs[0].Temperature = 75;
            control.SetSmartModeLight(setting, 0, 1);
            // After the reset, the same 75-degree colour is written again. The calls with (0, 1)
            // give only channel 1 lines in the expectation.
            control.ResetSmartModePreviRecord();
            control.SetSmartModeLight(setting, 0, 1);

            // 45 degrees: step 2 (60,0,180) half way to step 3 (90,0,150); 75: step 5 half way to 6.
            Assert.Equal(new[]
            {
                "COM4 01 C0 00 00 00 00 4B 00 A5", "COM4 02 C0 00 00 00 00 4B 00 A5",
                "COM4 01 C0 00 00 00 00 A5 00 4B", "COM4 01 C0 00 00 00 00 A5 00 4B"
            }, Frames());
        }

        [Fact]
        public void AudioLevelLightsTheMeterOnEachChannelsStripesAndSilenceDarkensItOnce()
        {
            string level = Path.Combine(_folder, "soundlevel.txt");
            File.WriteAllText(level, "0.45");
            var control = new HuePlusControl(Computer(45));
            var settings = new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusAudioMode) };
            // The audio processor reads its settings from this static list, so the test sets it to
            // the audio setting before starting.
            HuePlusAudioProcessor.HuePlusSettingsList = settings;
            try
            {
                control.SetAllHuePlusSettings(settings, 1);
                Thread.Sleep(300);
                string[] sound = Frames();
                // A level of 0 should darken the meter. The extra wait afterwards checks that no
                // further frames come while silence lasts.
                File.WriteAllText(level, "0");
                Thread.Sleep(300);
                string[] silence = Frames();
                Thread.Sleep(300);

                // Level 45: four LEDs full and the fifth at half of each stripe (channel 2 has two).
                string[] meter = Meter(4, "7F 00 00");
                // In the channel 2 line, the second stripe's meter starts ten LEDs in, after the
                // first stripe's five lit entries and five dark ones.
                Assert.Equal(new[] { AudioFrame(1, meter), AudioFrame(2, meter.Concat(Enumerable.Repeat("00 00 00", 5)).Concat(meter).ToArray()) }, sound.Take(2));
                Assert.Equal(new[] { AudioFrame(1), AudioFrame(2) }, silence.Skip(silence.Length - 2));
                // An unchanged frame count after another 300 ms shows the dark frames were written
                // once, not again on each pass.
                Assert.Equal(silence.Length, Frames().Length);
            }
            finally
            {
                // Switching the static list to a fixed-mode setting takes the audio thread out of
                // audio mode, and Join waits up to one second for it to end before the next test.
                HuePlusAudioProcessor.HuePlusSettingsList = new List<HuePlusXmlStructure> { Setting(ConstStrings.HuePlusFixedMode) };
                HuePlusAudioProcessor.HuePlusAudioModeThr.Join(1000);
            }
        }
    }
}
