/*
 * Defines the shape of a saved lighting profile file that XmlSerializer can read and write.
 * HuePlusXmlStructure is the root and is written as a <File> element. It holds device and channel
 * state plus one list of settings per lighting effect. Most effects share PresetSettings, audio
 * uses AudioSettings, and custom patterns use HuePlusCustom, whose HuePlusCustomSet entries carry
 * raw byte arrays per colour channel. Every class is plain state behind public get/set properties,
 * because XmlSerializer reads and writes only public read/write members and creates objects
 * through their default parameterless constructors. A list or array that is never assigned stays
 * null.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// XmlRoot sets the element name when this class is the document root, and XmlType gives the
    /// type itself the same name, File.
    /// </summary>
    [XmlType("File")]
    [XmlRoot("File")]
    public class HuePlusXmlStructure
    {
        private string deviceID;
        private bool[] ifChannelsSettingWork;
        private int[] channelModeProfileIndex;
        private string[] selectedModeName;
        private string whichPage;
        private string channel1OnOff;
        private string channel2OnOff;

        /// <summary>
        /// The field has an underscore because fixed is a C# keyword; the XML element still takes
        /// its name from the Fixed property.
        /// </summary>
        private List<PresetSettings> _fixed;
        private List<PresetSettings> breathing;
        private List<PresetSettings> fading;
        private List<PresetSettings> marquee;
        private List<PresetSettings> coveringMarquee;
        private List<PresetSettings> pulse;
        private List<PresetSettings> spectrumWave;
        private List<PresetSettings> alternating;
        private List<AudioSettings> audio;
        /// <summary>
        /// HuePlusSmartGradientProcessor.SetGradientColor reads the three SmartMode lists, indexing
        /// a preset's ColorThList at colorTh and colorTh + 1. A preset used there therefore needs
        /// at least ConstStrings.HuePlusSmartMaxColorIndex + 1 colours, or the call throws and is
        /// logged instead of setting a colour.
        /// </summary>
        private List<PresetSettings> smartModeGpuTemp;
        private List<PresetSettings> smartModeCpuTemp;
        private List<PresetSettings> smartModeFps;
        private List<HuePlusCustom> custom;
        private string updateDate;

        public string DeviceID { get { return deviceID; } set { deviceID = value; } }
        public bool[] IfChannelsSettingWork { get { return ifChannelsSettingWork; } set { ifChannelsSettingWork = value; } }
        public int[] ChannelModeProfileIndex { get { return channelModeProfileIndex; } set { channelModeProfileIndex = value; } }
        public string[] SelectedModeName { get { return selectedModeName; } set { selectedModeName = value; } }
        public string WhichPage { get { return whichPage; } set { whichPage = value; } }
        public string Channel1OnOff { get { return channel1OnOff; } set { channel1OnOff = value; } }
        public string Channel2OnOff { get { return channel2OnOff; } set { channel2OnOff = value; } }

        public List<PresetSettings> Fixed { get { return _fixed; } set { _fixed = value; } }
        public List<PresetSettings> Breathing { get { return breathing; } set { breathing = value; } }
        public List<PresetSettings> Fading { get { return fading; } set { fading = value; } }
        public List<PresetSettings> Marquee { get { return marquee; } set { marquee = value; } }
        public List<PresetSettings> CoveringMarquee { get { return coveringMarquee; } set { coveringMarquee = value; } }
        public List<PresetSettings> Pulse { get { return pulse; } set { pulse = value; } }
        public List<PresetSettings> SpectrumWave { get { return spectrumWave; } set { spectrumWave = value; } }
        public List<PresetSettings> Alternating { get { return alternating; } set { alternating = value; } }

        public List<AudioSettings> Audio { get { return audio; } set { audio = value; } }

        public List<PresetSettings> SmartModeGpuTemp { get { return smartModeGpuTemp; } set { smartModeGpuTemp = value; } }
        public List<PresetSettings> SmartModeCpuTemp { get { return smartModeCpuTemp; } set { smartModeCpuTemp = value; } }
        public List<PresetSettings> SmartModeFps { get { return smartModeFps; } set { smartModeFps = value; } }

        public List<HuePlusCustom> Custom { get { return custom; } set { custom = value; } }

        public string UpdateDate { get { return updateDate; } set { updateDate = value; } }
    }

    /// <summary>
    /// Audio entries carry a pattern-mode string and colours, but none of the byte options that
    /// PresetSettings has.
    /// </summary>
    public class AudioSettings
    {
        private string profileName;
        private string patternMode;
        private List<ColorRGB> colorThList;

        public string ProfileName { get { return profileName; } set { profileName = value; } }
        public string PatternMode { get { return patternMode; } set { patternMode = value; } }
        public List<ColorRGB> ColorThList { get { return colorThList; } set { colorThList = value; } }
    }

    public class PresetSettings
    {
        private string profileName;
        private List<ColorRGB> colorThList;
        /// <summary>
        /// These four options are single bytes, so each holds 0 to 255, and XmlSerializer writes
        /// each one as a plain number.
        /// </summary>
        private byte ledGroupSize;
        private byte speed;
        private byte direction;
        private byte optionByte;

        public string ProfileName { get { return profileName; } set { profileName = value; } }
        public List<ColorRGB> ColorThList { get { return colorThList; } set { colorThList = value; } }
        public byte LedGroupSize { get { return ledGroupSize; } set { ledGroupSize = value; } }
        public byte Speed { get { return speed; } set { speed = value; } }
        public byte Direction { get { return direction; } set { direction = value; } }
        public byte OptionByte { get { return optionByte; } set { optionByte = value; } }
    }

    /// <summary>
    /// Unlike a preset, a custom pattern holds a list of HuePlusCustomSet entries rather than one
    /// colour list, plus its own pattern-mode string and speed.
    /// </summary>
    public class HuePlusCustom
    {
        private string profileName;
        private string patternMode;
        private byte speed;
        private List<HuePlusCustomSet> colorThSets;

        public string ProfileName { get { return profileName; } set { profileName = value; } }
        public string PatternMode { get { return patternMode; } set { patternMode = value; } }
        public byte Speed { get { return speed; } set { speed = value; } }
        public List<HuePlusCustomSet> ColorThSets { get { return colorThSets; } set { colorThSets = value; } }
    }


    public class HuePlusCustomSet
    {
        /// <summary>
        /// XmlSerializer writes byte[] values as base64 text rather than one element per byte, so
        /// these arrays appear in the file as encoded strings.
        /// </summary>
        private byte[] ledThR;
        private byte[] ledThG;
        private byte[] ledThB;

        public byte[] LedThR { get { return ledThR; } set { ledThR = value; } }
        public byte[] LedThG { get { return ledThG; } set { ledThG = value; } }
        public byte[] LedThB { get { return ledThB; } set { ledThB = value; } }
    }
}
