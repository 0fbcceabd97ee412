/*
 * Records a window's position and size together with the screen and working-area dimensions,
 * serialized by XmlSerializer under a File root with one element per property.
 */
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlRoot("File")]
    [XmlType("File")]
    public class LocationXMLRecord
    {
        public double LeftPosition { get; set; }
        public double TopPosition { get; set; }
        public double ScreenHeight { get; set; }
        public double ScreenWidth { get; set; }
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public double WorkingAreaHeight { get; set; }
        public double WorkingAreaWidth { get; set; }
    }
}
