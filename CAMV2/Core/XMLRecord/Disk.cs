/*
 * Disk usage entry for XmlSerializer, written as one element; because every property is marked
 * XmlAttribute, the name, used space and total size all appear as attributes.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// 於XML記錄類別
    /// </summary>
    public class Disk
    {
        private string _Name;
        private double _UsedSpace;
        private double _TotalGB;

        [XmlAttribute]
        public string Name { get => _Name; set => _Name = value; }
        [XmlAttribute]
        public double UsedSpace { get => _UsedSpace; set => _UsedSpace = value; }
        [XmlAttribute]
        public double TotalGB { get => _TotalGB; set => _TotalGB = value; }
    }
}
