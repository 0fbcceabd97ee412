using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// Every field is an XML attribute of a single "Error" element, so one record is one element.
    /// </summary>
    [XmlType("Error")]
    [XmlRoot("Error")]
    public class ErrorXMLstructure
    {
         /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public int Year { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public int Month { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public int Day { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public int Hour { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public int Minute { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public string ErrorType { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary> 
        [XmlAttribute]
        public string ErrorMessage { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public string OccurAt { get; set; }
        /// <summary>Gets or sets an XML attribute.</summary>
        [XmlAttribute]
        public string CallBy { get; set; }
    }

}
