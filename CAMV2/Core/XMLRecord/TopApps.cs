/*
 * Ranking entry written as one element, with Name and Load as XML attributes.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// 於XML記錄應用程式工作排行的類別
    /// </summary>
    public class TopApps
    {
        private string _Name;
        private double _Load;
        [XmlAttribute]
        public string Name { get => _Name; set => _Name = value; }
        [XmlAttribute]
        public double Load { get => _Load; set => _Load = value; }
    }
}
