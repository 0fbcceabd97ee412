/*
 * Serializable pair of a timestamp string and a process note.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlRoot("File")]
    [XmlType("File")]
    public class FlowRecord
    {
        public string Time { get; set; }
        public string Process { get; set; }
    }
}
