/*
 * Holds the application's shared constants in one class. They cover JSON and XML record file
 * names, each paired with a damaged-file name, and key strings for notifications and stored data.
 * They also cover integer mode codes for Kraken and Grid devices, layout sizes, serial baud rates,
 * and HuePlus lighting mode names with their command bytes. Most members are const, so their
 * values are compiled into the code that uses them. The window position and the speed-level tables
 * are static fields instead, so any code can read and change them at runtime.
 */
namespace CAMV2.Core.XMLRecord {
    public class ConstStrings {
        public const string CamVersion = "2.1.8";
        /// <summary>
        /// Each record file name below has a companion name with a damaged suffix before the
        /// extension; the extension matches in every pair.
        /// </summary>
        public const string HardwareSpec = "HardwareSpec.json";
        public const string HardwareSpecDamaged = "HardwareSpec_Damaged.json";
        public const string PositionPath = "PositionRecord.xml";
        public const string PositionPathDamaged = "PositionRecord_damaged.xml";
        /// <summary>
        /// Custom DateTime format with a four-digit year, two-digit month and day, and a 24-hour
        /// time, so the resulting strings sort in time order when compared as plain text.
        /// </summary>
        public const string DateNowFormat = "yyyy.MM.dd-HH:mm:ss";
        public const string BasicNotification = "BasicNotification";
        public const string GridNotification = "GridNotification";
        public const string KrakenNotification = "KrakenNotification";
        public const string NotifyRecord = "NotifyRecord";
        public const string KrakenData = "KrakenData";
        public const string GridData = "GridData";

        #region Record
        /// <summary>
        /// The minute history is a JSON file while the day and hour histories are XML files, so
        /// each must be read with the matching serializer.
        /// </summary>
        public const string MinuteListDataPath = "DataHistory-Minute.json";
        public const string MinuteListDataPathDamaged = "DataHistory-Minute_damaged.json";
        public const string DayListDataPath = "DataHistory-Day.xml";
        public const string DayListDataPathDamaged = "DataHistory-Day_damaged.xml";
        public const string HourListDataPath = "DataHistory-Hour.xml";
        public const string HourListDataPathDamaged = "DataHistory-Hour_damaged.xml";
        public const string ComponentManagement = "ComponentManagement";
        #endregion Record

        #region X3 Silent Mode Configuration
        /// <summary>
        /// Kraken codes run 0 to 3 here, but the V2 Kraken set further down numbers silent as 1 and
        /// performance as 2. A stored integer therefore means different modes depending on which
        /// set wrote it.
        /// </summary>
        public const int KrakenManualMode = 0;
        public const int KrakenCustomMode = 1;
        public const int KrakenSilentMode = 2;
        public const int KrakenPerformanceMode = 3;
        #endregion X3 Silent Mode Configuration

        #region X5 Silent Mode Configuration
        /// <summary>
        /// In this Grid set 0 means custom, while in the V2 Grid set 0 means manual.
        /// </summary>
        public const int GridCustomMode = 0;
        public const int GirdSilentMode = 1;
        public const int GridPerformanceMode = 2;
        #endregion X5 Silent Mode Configuration

        #region Latest Data
        public const string Grid = "Grid";
        public const string GridRevA = "GridRevA";
        public const string GridRev2 = "GridRev2";
        public const string Kraken = "Kraken";
        public const string HuePlus = "HuePlus";
        #endregion

        #region Numeric Constant Hard Defined
        public const int WeekCounts = 7;
        public const int HourCounts = 24;
        public const int MinuteCounts = 60;
        public const int RoundCounts = 90;
        #endregion

        #region Security
        public const string ZipPassword = "ZIP_PASSWORD_PLACEHOLDER";
        #endregion

        #region Component Directory
        public const string SettingsFolder = "Settings/";
        #endregion

        #region Application Data String
        public const string LatestData = "LatestData";
        public const string AlwaysDownload = "AlwaysDownload";
        #endregion 

        #region ChipsetRecord Storage
        public const string Northbridge = "Northbridge";
        public const string Southbridge = "Southbridge";
        public const string ChipsetPath = "ChipsetRecord.json";
        public const string ChipsetPathDamaged = "ChipsetRecord_damaged.json";
        #endregion

        #region Monitor Panel
        /// <summary>
        /// Static fields rather than constants, so they keep one window position in memory for the
        /// whole process; both start at zero.
        /// </summary>
        public static double WindowLeft = 0;
        public static double WindowTop = 0;
        #endregion

        public const string CamShortCutName = "CAM.lnk";
        public const string GridTemporaryName = "GridTemporaryName";

        public const string CustomMode = "CustomMode";
        public const string ManualMode = "ManualMode";
        public const string SilentMode = "SilentMode";
        public const string PerformanceMode = "PerformanceMode";

        /// <summary>
        /// The speed-level tables are static arrays, not constants, so writing any element changes
        /// the table for every reader. Every table holds 21 entries, and the values in each never
        /// decrease from one entry to the next.
        /// </summary>
        public static byte[] KrakenSilentSpeedLevelsOnce = new byte[]{
            25, 25,  25,  25,  25,  25,  30,  35,  45,  55,  65,  75,
            75,  75,  100,  100,  100,  100,  100,  100,  100
        };

        public static byte[] KrakenSilentSpeedLevels = new byte[]{
            25, 25, 25, 25, 25, 25, 25, 25, 30, 35,  55,  75,
            100,  100,  100,  100,  100,  100,  100,  100,  100
        };

        public static byte[] KrakenPerformanceSpeedLevels = new byte[]{
            50, 50, 50, 50, 50,  50,  65,  75,  76,  77,  78,  80,
            100,  100,  100,  100,  100,  100,  100,  100,  100
        };

        /// <summary>
        /// The Grid tables are int arrays while the Kraken and default tables are byte arrays, so
        /// moving values between them needs a conversion.
        /// </summary>
        public static int[] GridSilentSpeedLevels = new int[]{
            40, 40, 40, 40,  40,  40,  40,  40,  45,  50,  55,  60,
            65, 70, 75, 80,  90,  100,  100,  100,  100
        };

        public static int[] GridPerformanceSpeedLevels = new int[]{
            40, 40, 40, 40, 40,  45,  50,  55,  60,  65,  70,  80,
            90,  100,  100,  100,  100,  100,  100,  100,  100
        };

        public static byte[] DefaultCustomSpeedLevels = new byte[]{
            40, 40, 40, 40, 40, 40, 40, 50, 60, 70,  80,  90,
            100, 100, 100, 100, 100, 100, 100, 100, 100
        };
        /// <summary>
        /// Every one of the 21 entries in the manual default table is 40.
        /// </summary>
        public static byte[] DefaultManualSpeedLevels = new byte[]{
            40, 40, 40, 40, 40, 40, 40, 40, 40, 40,  40,  40,
            40,  40,  40,  40,  40,  40,  40,  40,  40
        };

        public const string Space = " ";

        public const int DashBoardWidthChangingPoint = 581;

        public const string Cache = "Cache";

        public const string FPSRecord = "FPSRecord";

        public const string Day = "Day";
        public const string Hour = "Hour";
        public const string Minute = "Minute";

        /// <summary>
        /// The V2 Kraken set has no custom mode and shifts silent and performance down by one
        /// compared with the older Kraken set.
        /// </summary>
        public const int V2KrakenManualMode = 0;
        public const int V2KrakenSilentMode = 1;
        public const int V2KrakenPerformanceMode = 2;
        public const string KrakenSettingsV2Path = "KrakenSettingsV2.xml";
        public const string KrakenSettingsV2PathDamaged = "KrakenSettingsV2_damaged.xml";
        /// <summary>
        /// Each title height pair differs by 30: 70 versus 40 for component titles, and 30 versus 0
        /// for HuePlus titles.
        /// </summary>
        public const int ComponentTitleOriginalHeight = 70;
        public const int ComponentTitleHideComboHeight = 40;
        public const int HueComponentTitleOriginalHeight = 30;
        public const int HueComponentTitleHideComboHeight = 0;

        public const string GridSettingsV2Path = "GridSettingsV2.xml";
        public const string GridSettingsV2PathDamaged = "GridSettingsV2_damaged.xml";
        public const string HuePlusSettingsV2Path = "HuePlusSettingsV2.xml";
        public const string HuePlusSettingsV2PathDamaged = "HuePlusSettingsV2_damaged.xml";
        public const int V2GridManualMode = 0;
        public const int V2GirdSilentMode = 1;
        public const int V2GridPerformanceMode = 2;
        public const string RevA = "RevA";
        public const int SettingPageResizePoint = 650;
        public const int GridFanDataResizePoint = 505;

        public const int GridFanDataWideH = 280;
        public const int GridFanDataWideW = 550;
        public const int GridFanDataNarrowH = 410;
        public const int GridFanDataNarrowW = 380;

        /// <summary>
        /// These are three standard serial baud rates.
        /// </summary>
        public const int ProtocolBaudRate4800 = 4800;
        public const int ProtocolBaudRate9600 = 9600;
        public const int ProtocolBaudRate256000 = 256000;

        /// <summary>
        /// The per-LED custom flag 0x01 is separate from HuePlusCustomModeCode 0xFF below.
        /// </summary>
        public const byte HuePlusCustomModeEachLEDMode = 0x01;
        public const int FpsRecordsPerMin = 20;
        public const int FpsMinCounts = 180;
        public const int FpsMinChartNodeCounts = 200;
        public const int FpsMinChartPeriod = 10;
        public const int FpsRecordInterval = 10;
        public const int HideColorShift = -250;
        public const int ShowColorShift = -420;
        #region Preset Mode Strings
        /// <summary>
        /// Each preset name is followed by its command byte. All eight preset codes lie between
        /// 0xC0 and 0xCA, and no two presets share a code.
        /// </summary>
        public const string HuePlusFixedMode = "FIXED";
        public const byte HuePlusFixedModeCode = 0xC0;

        public const string HuePlusBreathingMode = "BREATHING";
        public const byte HuePlusBreathingModeCode = 0xCA;

        public const string HuePlusFadingMode = "FADING";
        public const byte HuePlusFadingModeCode = 0xC1;

        public const string HuePlusMarqueeMode = "MARQUEE";
        public const byte HuePlusMarqueeModeCode = 0xC4;

        public const string HuePlusCoveringMarqueeMode = "COVERING MARQUEE";
        public const byte HuePlusCoveringMarqueeModeCode = 0xC6;

        public const string HuePlusPulseMode = "PULSE";
        public const byte HuePlusPulseModeCode = 0xC9;

        public const string HuePlusSpectrumWaveMode = "SPECTRUM WAVE";
        public const byte HuePlusSpectrumWaveModeCode = 0xC2;

        public const string HuePlusAlternatingMode = "ALTERNATING";
        public const byte HuePlusAlternatingModeCode = 0xC8;
        #endregion
        #region Smart Options
        /// <summary>
        /// All three smart options use 0xC0, the same byte as the fixed preset, so the byte alone
        /// does not tell these modes apart; only their names differ.
        /// </summary>
        public const string HuePlusSmartGpuTemp = "GPU TEMP";
        public const byte HuePlusSmartGpuTempCode = 0xC0;

        public const string HuePlusSmartCpuTemp = "CPU TEMP";
        public const byte HuePlusSmartCpuTempCode = 0xC0;

        public const string HuePlusSmartFps = "FPS";
        public const byte HuePlusSmartFpsCode = 0xC0;
        #endregion
        #region Custom Mode Strings
        public const string HuePlusCustomMode = "CUSTOM";
        public const byte HuePlusCustomModeCode = 0xFF;
        #endregion
        #region Audio Mode Strings
        /// <summary>
        /// The audio modes have names only and no command bytes in this class.
        /// </summary>
        public const string HuePlusAudioMode = "AUDIO";
        public const string HuePlusAudioDefaultMode = "AUDIO-DEFAULT";
        public const string HuePlusAudioDefault2Mode = "AUDIO-DEFAULT2";
        public const string HuePlusAudioDefault3Mode = "AUDIO-DEFAULT3";
        #endregion

        public const byte HuePlusSyncChannel= 0x00;
        /// <summary>
        /// The indices 0 to 2 line up with the PRESET, SMART and CUSTOM page names below; the AUDIO
        /// page has no index constant.
        /// </summary>
        public const int HuePlusPresetPageIndex = 0;
        public const int HuePlusSmartPageIndex = 1;
        public const int HuePlusCustomPageIndex = 2;

        #region Page Name
        public const string HuePlusPresetPage = "PRESET";
        public const string HuePlusSmartPage = "SMART";
        /// <summary>
        /// The CUSTOM page name equals HuePlusCustomMode, and the AUDIO page name equals
        /// HuePlusAudioMode, so one string matches both a page and a mode.
        /// </summary>
        public const string HuePlusCustomPage = "CUSTOM";
        public const string HuePlusAudioPage = "AUDIO";
        #endregion

        public const string On = "On";
        public const string Off = "Off";

        public const int HuePlusSmartMaxColorIndex = 8;
        /// <summary>
        /// Both enable flags use the top bit of a byte, while DisablePresetOption clears every bit.
        /// </summary>
        public const byte EnableMarqueeComet = 0x80;
        public const byte EnableAlternatingMoving = 0x80;
        public const byte DisablePresetOption = 0x00;
        public const string HuePlusFirmwareFolder = "HuePlusFW";
        public const string HuePlusFirmwareFile = "HuePlusFirmware";
    }
}
