/*
 * Holds one Kraken device's lighting modes, colours, speed values and custom fan curves as a plain
 * record that XmlSerializer writes and reads under a root element named File. Each public
 * read/write property becomes its own child element, and each ColorRGB property nests its R, G and
 * B values as further child elements.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlRoot("File")]
    [XmlType("File")]
    public class KrakenXMLOverview
    {
        public int AutoModeTab { get; set; }
        public ColorRGB Standard { get; set; }
        public ColorRGB Breathing { get; set; }
        public ColorRGB Blink { get; set; }
        public ColorRGB HighTemperature { get; set; }
        public bool StandardIsChecked { get; set; }
        public bool BreathingIsChecked { get; set; }
        public bool BlinkIsChecked { get; set; }
        public bool RainbowIsChecked { get; set; }
        public string OffIsChecked { get; set; }
        public int HighTemperatureValue { get; set; }
        public int StandardSpeedValue { get; set; }
        public int BreathingSpeedValue { get; set; }
        public int BlinkSpeedValue { get; set; }
        public int HighTemperatureSpeedValue { get; set; }
        public int ManualRPMValue { get; set; }
        public int[] CustomerMode { get; set; }


        public List<V2CustomFan> V2CustomMode { get; set; }


        public string SpeedChangeWith { get; set; }
        public string UpdateDate { get; set; }
    }

    public class ColorRGB
    {
        /// <summary>
        /// Each channel is a byte, so every colour component is limited to 0–255 when stored and
        /// read back.
        /// </summary>
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}
