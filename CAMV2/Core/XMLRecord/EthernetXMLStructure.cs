namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// One network adapter of EthernetStatus.xml.
    /// </summary>
    public class EthernetXMLStructure
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
