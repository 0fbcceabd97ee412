/*
 * Holds three strings, Email, Ips and HostName, which XmlSerializer writes as attributes of one
 * element.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    public class Account
    {
        [XmlAttribute]
        public string Email { get; set; }
        [XmlAttribute]
        public string Ips { get; set; }
        [XmlAttribute]
        public string HostName { get; set; }
    }
}
