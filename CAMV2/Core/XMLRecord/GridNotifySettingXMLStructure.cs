/*
 * Holds notification on/off flags and numeric thresholds as a plain settings record that
 * XmlSerializer can read and write, with File as the document's root element.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlType("File")]
    [XmlRoot("File")]
    public class GridNotifySettingXMLStructure
    {
        public string NameAndPort { get; set; }

        public bool WattNotify { get; set; }

        public bool VoltageNotify { get; set; }

        public bool Fan1Notify { get; set; }

        public bool Fan2Notify { get; set; }

        public bool Fan3Notify { get; set; }

        public bool Fan4Notify { get; set; }

        public bool Fan5Notify { get; set; }

        public bool Fan6Notify { get; set; }

        public int WattUpperLimit { get; set; }

        public double VoltageUpperLimit { get; set; }

        public double VoltageLowerLimit { get; set; }

        public int RpmLowerLimit1 { get; set; }

        public int RpmLowerLimit2 { get; set; }

        public int RpmLowerLimit3 { get; set; }

        public int RpmLowerLimit4 { get; set; }

        public int RpmLowerLimit5 { get; set; }

        public int RpmLowerLimit6 { get; set; }

        /// <summary>
        /// Kept as a string, so the serializer writes and reads the text exactly as given and does
        /// no date parsing or formatting.
        /// </summary>
        public string UpdateDate { get; set; }
    }
}
