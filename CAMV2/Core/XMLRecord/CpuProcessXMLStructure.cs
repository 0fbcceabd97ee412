/*
 * Serializable record pairing a process name with its load value, written as a File element.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlRoot("File")]
    [XmlType("File")]
    public class CpuProcessXMLStructure
    {
        public string ProcessName { get; set; }
        public double LoadValue { get; set; }
    }
}
