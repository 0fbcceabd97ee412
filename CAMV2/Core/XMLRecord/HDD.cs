/*
 * Drive entry for XmlSerializer that adds a temperature to the disk fields, all written as XML
 * attributes, plus an array of HDDSmartData records.
 */
using static CAMV2.Data.HardwareStructure;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    public class HDD
    {
        private string _Name;
        private double _Temperature;
        private double _UsedSpace;
        private double _TotalGB;
        private HDDSmartData[] _SmartData;

        [XmlAttribute]
        public string Name { get => _Name; set => _Name = value; }
        [XmlAttribute]
        public double Temperature { get => _Temperature; set => _Temperature = value; }
        [XmlAttribute]
        public double UsedSpace { get => _UsedSpace; set => _UsedSpace = value; }
        [XmlAttribute]
        public double TotalGB { get => _TotalGB; set => _TotalGB = value; }
        /// <summary>
        /// This property is left unmarked, so the array is written as a nested element with one
        /// child per item, since XML attributes hold only simple values.
        /// </summary>
        public HDDSmartData[] SmartData { get => _SmartData; set => _SmartData = value; }
    }
}
