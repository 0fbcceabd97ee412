using System;
using System.Collections.Generic;
using System.Threading;
using CAMV2.Core.XMLRecord;
using MyProtocol;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// The LED controllers, found through MyProtocol, each with channels 1 and 2. A channel takes
    /// the setting of entry 0 when that one is in force for both channels or its own is not, as
    /// the audio loop does, and gets the frame of its mode: a preset, a smart mode (rewritten
    /// each second when its colour changes), custom, or audio (written by HuePlusAudioProcessor).
    /// </summary>
    public class HuePlusControl
    {
        /// <summary>
        /// A read request { ReadCommand, channel } is answered by the channel's stripe count. Presets,
        /// smart modes and a switched-off channel get { channel, mode code, speed, direction,
        /// option, LED group size } and then R, G, B of each colour; custom and audio get
        /// { channel, mode, r, g, b } and then R, G, B of each LED (SetAudioModeLight).
        /// </summary>
        public const byte ReadCommand = 0x01;

        private HardwareDetector.Computer _detector = null;
        private string[] _ports = new string[0];

        /// <summary>
        /// Smart colour last written per slot of HuePlusSmartGradientProcessor (controller * 2 +
        /// channel - 1); -1 when none was.
        /// </summary>
        private int[] _previSmartR = new int[10];
        private int[] _previSmartG = new int[10];
        private int[] _previSmartB = new int[10];

        /// <summary>
        /// Finds the controllers attached, builds one HuePlus for each and gives the audio loop the
        /// live snapshot.
        /// </summary>
        public HuePlusControl(HardwareDetector.Computer hd)
        {
            _detector = hd;
            HuePlusAudioProcessor.Data = hd._aComputer;
            ResetSmartModePreviRecord();
            var ports = new List<string>();
            string port;
            while ((port = MySerialPortProcess.ProductInListFinder(ConstStrings.HuePlus, ports.Count + 1)) != null)
                ports.Add(port);
            if (ports.Count > 0)
            {
                _ports = ports.ToArray();
                _detector.BuildPrismLed(_ports.Length);
            }
        }

        /// <summary>
        /// Applies the saved settings and starts the loop that follows the smart modes, when a
        /// controller was found.
        /// </summary>
        public void Start()
        {
            if (_ports.Length == 0)
                return;
            SetAllHuePlusSettings(HuePlusAudioProcessor.HuePlusSettingsList, _ports.Length);
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        GetStripeCounts();
                        var settings = HuePlusAudioProcessor.HuePlusSettingsList;
                        for (int which = 0; which < _ports.Length && settings != null && which < settings.Count; which++)
                            for (byte channel = 1; channel <= 2; channel++)
                                if (IsChannelOn(settings[which], channel))
                                    SetSmartModeLight(settings[which], which, channel);
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void ResetSmartModePreviRecord()
        {
            for (int i = 0; i < _previSmartR.Length; i++)
                _previSmartR[i] = _previSmartG[i] = _previSmartB[i] = -1;
        }

        /// <summary>
        /// Writes each channel of the first componentCounts controllers the frame of its setting,
        /// and starts the audio loop when a channel is in audio mode.
        /// </summary>
        public void SetAllHuePlusSettings(List<HuePlusXmlStructure> settings, int componentCounts)
        {
            if (settings == null)
                return;
            GetStripeCounts();
            bool audio = false;
            for (int which = 0; which < _ports.Length && which < componentCounts && which < settings.Count; which++)
            {
                for (byte channel = 1; channel <= 2; channel++)
                {
                    try
                    {
                        HuePlusXmlStructure setting = settings[which];
                        int index = GetSettingIndex(setting, channel);
                        string mode = setting.SelectedModeName[index];
                        int profile = setting.ChannelModeProfileIndex[index];
                        var preset = GetPreset(setting, mode);
                        if (!IsChannelOn(setting, channel))
                            WritePresetFrame(_ports[which], channel, ConstStrings.HuePlusFixedModeCode, new PresetSettings { ColorThList = new List<ColorRGB> { new ColorRGB() } });
                        else if (mode == ConstStrings.HuePlusAudioMode)
                            audio = true;
                        else if (mode == ConstStrings.HuePlusCustomMode)
                        {
                            foreach (HuePlusCustomSet set in setting.Custom[profile].ColorThSets)
                                SetAudioModeLight(_ports[which], channel, ConstStrings.HuePlusCustomModeCode, 0, 0, 0, set.LedThR, set.LedThG, set.LedThB);
                        }
                        else if (preset.Code != 0)
                            WritePresetFrame(_ports[which], channel, preset.Code, preset.Profiles[profile]);
                        else
                            SetSmartModeLight(setting, which, channel);
                    }
                    catch (Exception ex)
                    {
                        ErrorXMLProcess.ExceptionProcess(ex);
                    }
                }
            }
            if (audio)
                HuePlusAudioProcessor.StartDetecting();
        }

        /// <summary>
        /// Writes the smart colour of a channel in a smart mode when it differs from the one last
        /// written there. The colour is the step of the preset colours the GPU or CPU temperature
        /// or the game's frame rate reaches.
        /// </summary>
        public void SetSmartModeLight(HuePlusXmlStructure setting, int which, byte channel)
        {
            int index = GetSettingIndex(setting, channel);
            string mode = setting.SelectedModeName[index];
            int slot = which * 2 + channel - 1;
            int colorTh = 0, gradientTh = 0;
            int[] smartR, smartG, smartB;
            List<PresetSettings> smartMode;
            if (mode == ConstStrings.HuePlusSmartGpuTemp)
            {
                HuePlusSmartGradientProcessor.CheckColorThByGpuTemp(ref colorTh, ref gradientTh, _detector._aComputer);
                smartMode = setting.SmartModeGpuTemp;
                smartR = HuePlusSmartGradientProcessor.SmartGpuTempR; smartG = HuePlusSmartGradientProcessor.SmartGpuTempG; smartB = HuePlusSmartGradientProcessor.SmartGpuTempB;
            }
            else if (mode == ConstStrings.HuePlusSmartCpuTemp)
            {
                HuePlusSmartGradientProcessor.CheckColorThByCpuTemp(ref colorTh, ref gradientTh, _detector._aComputer);
                smartMode = setting.SmartModeCpuTemp;
                smartR = HuePlusSmartGradientProcessor.SmartCpuTempR; smartG = HuePlusSmartGradientProcessor.SmartCpuTempG; smartB = HuePlusSmartGradientProcessor.SmartCpuTempB;
            }
            else if (mode == ConstStrings.HuePlusSmartFps)
            {
                HuePlusSmartGradientProcessor.CheckColorThByFps(ref colorTh, ref gradientTh);
                smartMode = setting.SmartModeFps;
                smartR = HuePlusSmartGradientProcessor.SmartFpsR; smartG = HuePlusSmartGradientProcessor.SmartFpsG; smartB = HuePlusSmartGradientProcessor.SmartFpsB;
            }
            else
                return;
            int profile = setting.ChannelModeProfileIndex[index];
            HuePlusSmartGradientProcessor.SetGradientColor(smartMode, profile, colorTh, gradientTh, slot, smartR, smartG, smartB);
            if (smartR[slot] < 0 || (smartR[slot] == _previSmartR[slot] && smartG[slot] == _previSmartG[slot] && smartB[slot] == _previSmartB[slot]))
                return;
            _previSmartR[slot] = smartR[slot];
            _previSmartG[slot] = smartG[slot];
            _previSmartB[slot] = smartB[slot];
            var colour = new ColorRGB { R = (byte)smartR[slot], G = (byte)smartG[slot], B = (byte)smartB[slot] };
            WritePresetFrame(_ports[which], channel, ConstStrings.HuePlusFixedModeCode, new PresetSettings
            {
                ColorThList = new List<ColorRGB> { colour },
                Speed = smartMode[profile].Speed,
                Direction = smartMode[profile].Direction,
                OptionByte = smartMode[profile].OptionByte,
                LedGroupSize = smartMode[profile].LedGroupSize
            });
        }

        /// <summary>
        /// Writes one frame of LED colours to a channel: the audio meter, or a custom colour set.
        /// </summary>
        public static void SetAudioModeLight(string port, byte channel, byte mode, byte r, byte g, byte b, byte[] stripR, byte[] stripG, byte[] stripB)
        {
            if (port == null)
                return;
            var frame = new List<byte> { channel, mode, r, g, b };
            for (int led = 0; led < stripR.Length; led++)
                frame.AddRange(new[] { stripR[led], stripG[led], stripB[led] });
            MySerialPortProcess.Write(port, frame.ToArray());
        }

        private static void WritePresetFrame(string port, byte channel, byte modeCode, PresetSettings preset)
        {
            var frame = new List<byte> { channel, modeCode, preset.Speed, preset.Direction, preset.OptionByte, preset.LedGroupSize };
            foreach (ColorRGB colour in preset.ColorThList)
                frame.AddRange(new[] { colour.R, colour.G, colour.B });
            MySerialPortProcess.Write(port, frame.ToArray());
        }

        /// <summary>
        /// Mode code and profiles of a preset mode; code 0 for any other mode.
        /// </summary>
        private static (byte Code, List<PresetSettings> Profiles) GetPreset(HuePlusXmlStructure setting, string mode)
        {
            switch (mode)
            {
                case ConstStrings.HuePlusFixedMode: return (ConstStrings.HuePlusFixedModeCode, setting.Fixed);
                case ConstStrings.HuePlusBreathingMode: return (ConstStrings.HuePlusBreathingModeCode, setting.Breathing);
                case ConstStrings.HuePlusFadingMode: return (ConstStrings.HuePlusFadingModeCode, setting.Fading);
                case ConstStrings.HuePlusMarqueeMode: return (ConstStrings.HuePlusMarqueeModeCode, setting.Marquee);
                case ConstStrings.HuePlusCoveringMarqueeMode: return (ConstStrings.HuePlusCoveringMarqueeModeCode, setting.CoveringMarquee);
                case ConstStrings.HuePlusPulseMode: return (ConstStrings.HuePlusPulseModeCode, setting.Pulse);
                case ConstStrings.HuePlusSpectrumWaveMode: return (ConstStrings.HuePlusSpectrumWaveModeCode, setting.SpectrumWave);
                case ConstStrings.HuePlusAlternatingMode: return (ConstStrings.HuePlusAlternatingModeCode, setting.Alternating);
                default: return (0, null);
            }
        }

        /// <summary>
        /// Entry of the setting a channel follows: its own when entry 0 is not in force and its
        /// own is, else entry 0.
        /// </summary>
        private static int GetSettingIndex(HuePlusXmlStructure setting, byte channel)
        {
            bool[] work = setting.IfChannelsSettingWork;
            return work != null && work.Length > channel && !work[0] && work[channel] ? channel : 0;
        }

        private static bool IsChannelOn(HuePlusXmlStructure setting, byte channel)
        {
            return (channel == 1 ? setting.Channel1OnOff : setting.Channel2OnOff) != ConstStrings.Off;
        }

        /// <summary>
        /// Reads the stripe count of both channels of every controller; a channel that gives no
        /// answer has none.
        /// </summary>
        private void GetStripeCounts()
        {
            for (int which = 0; which < _ports.Length; which++)
            {
                for (byte channel = 1; channel <= 2; channel++)
                {
                    byte[] answer = MySerialPortProcess.Read(_ports[which], new byte[] { ReadCommand, channel });
                    _detector._aComputer.HuePlusLed[which].StripeCountsInChannel[channel] = answer != null && answer.Length > 0 ? answer[0] : (byte)0;
                }
            }
        }
    }
}
