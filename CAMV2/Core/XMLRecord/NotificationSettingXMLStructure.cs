/*
 * Holds the program's notification and startup settings in a shape that XmlSerializer can write
 * and read, with File as the root element. Each setting is a public read/write property over a
 * private field, and the class keeps the implicit parameterless constructor that XmlSerializer
 * needs to create it. The settings are general options such as language and startup behaviour,
 * on/off flags, int limits (plus one double limit) that share a name stem with many of those
 * flags, and a few stored counts and times. The class has no logic, so any checking of values is
 * left to the code that fills or reads the object.
 */
using System;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// XmlRoot fixes the root element name as File, so renaming the class does not change the XML
    /// it reads or writes, and XmlType gives the XML type the same name.
    /// </summary>
    [XmlRoot("File")]
    [XmlType("File")]
    public class NotificationSettingXMLStructure
    {
        /// <summary>
        /// XmlSerializer does not serialize private fields, only the public read/write properties
        /// below, and it names each element after its property, so renaming a property changes its
        /// element name and files written earlier will no longer fill that property.
        /// </summary>
        private bool _IsNotifyDisable;
        /// <summary>
        /// The language string stays null when nothing sets it, XmlSerializer then writes no
        /// element for it, and reading that file back leaves the property null again.
        /// </summary>
        private string _Language;
        private bool _StartMinimized;
        private bool _AutoStart;
        private bool _HidePublicIP;
        private bool _StopPopup;
        private bool _CpuLoadNotification;
        private bool _CpuTemperatureNotification;
        private bool _CpuFanNotification;
        private bool _GpuLoadNotification;
        private bool _GpuTemperatureNotification;
        private bool _GpuFanNotification;
        private bool _MainBoardTempNotification;
        private bool _MainBoardVBatNotification;
        private bool _RamLoadNotification;
        private bool _HddLoadNotification;
        private bool _HddTemperatureNotification;
        private bool _AppLoadNotification;
        private bool _CleaningNotification;
        private bool _ClearAllNotification;
        private bool _SpecModifications;
        private bool _InternetStatus;
        /// <summary>
        /// All limits except MainBoardVBatLowerLimit are ints, so a missing element reads back as
        /// 0, and an element holding a fraction cannot be loaded into them.
        /// </summary>
        private int _CpuLoadUpperLimit;
        private int _CpuTemperatureUpperLimit;
        private int _CpuFanLowerLimit;
        private int _GpuLoadUpperLimit;
        private int _GpuTemperatureUpperLimit;
        private int _GpuFanLowerLimit;
        /// <summary>
        /// Declared as System.Double, which is the same type as the double property that exposes
        /// it.
        /// </summary>
        private Double _MainBoardVBatLowerLimit;
        private int _MainBoardTemperatureUpperLimit;
        private int _RamLoadUpperLimit;
        private int _HddLoadUpperLimit;
        private int _HddTemperatureUpperLimit;
        private int _AppLoadUpperLimit;
        private int _CleaningDuration;
        /// <summary>
        /// Holds DateTime.MinValue until set or when the file lacks the element, and XmlSerializer
        /// writes it in xsd:dateTime form.
        /// </summary>
        private DateTime _LastCleaningTime;
        private int _GridLastCount;
        private int _KrakenLastCount;
        private string _UpdateDate;

        /// <summary>
        /// Every bool here starts as false and stays false when the file lacks its element, so
        /// reading an older or hand-edited file turns off any setting that file does not mention.
        /// </summary>
        public bool IsNotifyDisable
        {
            get
            {
                return _IsNotifyDisable;
            }

            set
            {
                _IsNotifyDisable = value;
            }
        }
        public string Language
        {
            get
            {
                return _Language;
            }

            set
            {
                _Language = value;
            }
        }
        /// <summary>
        /// StartMinimized, AutoStart, HidePublicIP and StopPopup are general options rather than
        /// flags paired with a limit, and each is stored with no link to the others.
        /// </summary>
        public bool StartMinimized
        {
            get
            {
                return _StartMinimized;
            }

            set
            {
                _StartMinimized = value;
            }
        }
        public bool AutoStart
        {
            get
            {
                return _AutoStart;
            }

            set
            {
                _AutoStart = value;
            }
        }
        public bool HidePublicIP
        {
            get
            {
                return _HidePublicIP;
            }

            set
            {
                _HidePublicIP = value;
            }
        }
        public bool StopPopup
        {
            get
            {
                return _StopPopup;
            }
            set
            {
                _StopPopup = value;
            }
        }
        /// <summary>
        /// This flag shares its name stem with CpuLoadUpperLimit, but the two are separate fields,
        /// so turning the flag off keeps the limit value and it is still written to the file.
        /// </summary>
        public bool CpuLoadNotification
        {
            get
            {
                return _CpuLoadNotification;
            }
            set
            {
                _CpuLoadNotification = value;
            }
        }
        public bool CpuTemperatureNotification
        {
            get
            {
                return _CpuTemperatureNotification;
            }

            set
            {
                _CpuTemperatureNotification = value;
            }
        }
        public bool CpuFanNotification
        {
            get
            {
                return _CpuFanNotification;
            }

            set
            {
                _CpuFanNotification = value;
            }
        }
        public bool GpuLoadNotification
        {
            get
            {
                return _GpuLoadNotification;
            }

            set
            {
                _GpuLoadNotification = value;
            }
        }
        public bool GpuTemperatureNotification
        {
            get
            {
                return _GpuTemperatureNotification;
            }

            set
            {
                _GpuTemperatureNotification = value;
            }
        }
        public bool GpuFanNotification
        {
            get
            {
                return _GpuFanNotification;
            }

            set
            {
                _GpuFanNotification = value;
            }
        }
        public bool MainBoardTempNotification
        {
            get
            {
                return _MainBoardTempNotification;
            }

            set
            {
                _MainBoardTempNotification = value;
            }
        }
        public bool MainBoardVBatNotification
        {
            get
            {
                return _MainBoardVBatNotification;
            }

            set
            {
                _MainBoardVBatNotification = value;
            }
        }
        public bool RamLoadNotification
        {
            get
            {
                return _RamLoadNotification;
            }

            set
            {
                _RamLoadNotification = value;
            }
        }
        public bool HddLoadNotification
        {
            get
            {
                return _HddLoadNotification;
            }

            set
            {
                _HddLoadNotification = value;
            }
        }
        public bool HddTemperatureNotification
        {
            get
            {
                return _HddTemperatureNotification;
            }

            set
            {
                _HddTemperatureNotification = value;
            }
        }
        public bool AppLoadNotification
        {
            get
            {
                return _AppLoadNotification;
            }

            set
            {
                _AppLoadNotification = value;
            }
        }
        public bool CleaningNotification
        {
            get
            {
                return _CleaningNotification;
            }

            set
            {
                _CleaningNotification = value;
            }
        }
        public bool ClearAllNotification
        {
            get
            {
                return _ClearAllNotification;
            }

            set
            {
                _ClearAllNotification = value;
            }
        }
        public bool SpecModifications
        {
            get
            {
                return _SpecModifications;
            }

            set
            {
                _SpecModifications = value;
            }
        }
        /// <summary>
        /// Its name lacks the Notification ending that the other flags share, but it is stored and
        /// serialized the same way, as a bool that defaults to false.
        /// </summary>
        public bool InternetStatus
        {
            get
            {
                return _InternetStatus;
            }

            set
            {
                _InternetStatus = value;
            }
        }
        public int CpuLoadUpperLimit
        {
            get
            {
                return _CpuLoadUpperLimit;
            }

            set
            {
                _CpuLoadUpperLimit = value;
            }
        }
        public int CpuTemperatureUpperLimit
        {
            get
            {
                return _CpuTemperatureUpperLimit;
            }

            set
            {
                _CpuTemperatureUpperLimit = value;
            }
        }
        /// <summary>
        /// This limit and GpuFanLowerLimit are named as lower limits, unlike the upper limits
        /// around them, yet the class stores them all alike as plain ints with no range check and 0
        /// when unset.
        /// </summary>
        public int CpuFanLowerLimit
        {
            get
            {
                return _CpuFanLowerLimit;
            }

            set
            {
                _CpuFanLowerLimit = value;
            }
        }
        public int GpuLoadUpperLimit
        {
            get
            {
                return _GpuLoadUpperLimit;
            }

            set
            {
                _GpuLoadUpperLimit = value;
            }
        }
        public int GpuTemperatureUpperLimit
        {
            get
            {
                return _GpuTemperatureUpperLimit;
            }

            set
            {
                _GpuTemperatureUpperLimit = value;
            }
        }
        public int GpuFanLowerLimit
        {
            get
            {
                return _GpuFanLowerLimit;
            }

            set
            {
                _GpuFanLowerLimit = value;
            }
        }
        /// <summary>
        /// This is the only double limit, so an element holding a value such as 3.1 reads back
        /// unchanged here, while the same text in one of the int limits would stop the file from
        /// loading.
        /// </summary>
        public double MainBoardVBatLowerLimit
        {
            get
            {
                return _MainBoardVBatLowerLimit;
            }

            set
            {
                _MainBoardVBatLowerLimit = value;
            }
        }
        public int MainBoardTemperatureUpperLimit
        {
            get
            {
                return _MainBoardTemperatureUpperLimit;
            }

            set
            {
                _MainBoardTemperatureUpperLimit = value;
            }
        }
        public int RamLoadUpperLimit
        {
            get
            {
                return _RamLoadUpperLimit;
            }

            set
            {
                _RamLoadUpperLimit = value;
            }
        }
        public int HddLoadUpperLimit
        {
            get
            {
                return _HddLoadUpperLimit;
            }

            set
            {
                _HddLoadUpperLimit = value;
            }
        }
        public int HddTemperatureUpperLimit
        {
            get
            {
                return _HddTemperatureUpperLimit;
            }

            set
            {
                _HddTemperatureUpperLimit = value;
            }
        }
        public int AppLoadUpperLimit
        {
            get
            {
                return _AppLoadUpperLimit;
            }

            set
            {
                _AppLoadUpperLimit = value;
            }
        }
        /// <summary>
        /// Stored as a plain int, and nothing in this class ties it to CleaningNotification or
        /// LastCleaningTime.
        /// </summary>
        public int CleaningDuration
        {
            get
            {
                return _CleaningDuration;
            }

            set
            {
                _CleaningDuration = value;
            }
        }
        public DateTime LastCleaningTime
        {
            get
            {
                return _LastCleaningTime;
            }

            set
            {
                _LastCleaningTime = value;
            }
        }
        /// <summary>
        /// GridLastCount and KrakenLastCount are plain ints that read back as 0 when never set or
        /// when missing from the file.
        /// </summary>
        public int GridLastCount
        {
            get
            {
                return _GridLastCount;
            }

            set
            {
                _GridLastCount = value;
            }
        }
        public int KrakenLastCount
        {
            get
            {
                return _KrakenLastCount;
            }

            set
            {
                _KrakenLastCount = value;
            }
        }
        /// <summary>
        /// Kept as plain text, so nothing in this class parses it or checks that it holds a date.
        /// </summary>
        public string UpdateDate
        {
            get
            {
                return _UpdateDate;
            }

            set
            {
                _UpdateDate = value;
            }
        }
    }
}
