using System.IO;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// Kraken.xml 설정 관련 클래스
    /// </summary>
    [XmlRoot("File")]
    [XmlType("File")]
    public class KrakenNotifySettingXMLStructure
    {
        /// <summary>
        /// Kraken Name + '_' + ComPort Number
        /// 예: 'Kraken.Z73_COM14'
        /// </summary>
        public string NameAndPort { get; set; }

        /// <summary>
        /// 펌프RPM 알림 설정 유무
        /// </summary>
        public bool PumpNotify { get; set; }

        /// <summary>
        /// 수온 알림 설정 유무
        /// </summary>
        public bool WaterTempNotify { get; set; }

        /// <summary>
        /// 팬RPM 알림 설정 유무
        /// </summary>
        public bool FanNotify { get; set; }

        /// <summary>
        /// 수온 상한치
        /// </summary>
        public double WaterTempUpperLimit { get; set; }

        /// <summary>
        /// 펌프RPM 하한치
        /// </summary>
        public int PumpRpmLowerLimit { get; set; }

        /// <summary>
        /// 팬RPM 하한치
        /// </summary>
        public int FanRpmLowerLimit { get; set; }

        /// <summary>
        /// Kept as a string, so the serializer does no date parsing or checking.
        /// </summary>
        public string UpdateDate { get; set; }
    }
}
