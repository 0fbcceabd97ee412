/*
 * Stores per-entry tab, mode, speed and channel settings as an XmlSerializer-compatible record
 * whose root element is File, mixing scalars, arrays and a list of V2CustomFan items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    [XmlRoot("File")]
    [XmlType("File")]
    public class GridXMLOverview
    {
        public string NameAndPort { get; set; }

        public int HeatTab { get; set; }

        public int AutoModeTab { get; set; }

        /// <summary>
        /// Each array serializes as a wrapper element with one child per item, and a null array
        /// writes no element at all.
        /// </summary>
        public int[] ChannelModeIndex { get; set; }

        public string ModeLabel { get; set; }

        public string SpeedChangeWith { get; set; }

        public string[] ChannelSpeedChangeWith { get; set; }

        public int ManualRPMValue { get; set; }

        public int[] CustomerMode { get; set; }

        public string[] ChannelName { get; set; }

        public List<V2CustomFan> V2CustomMode { get; set; }

        public int[] V2ManualRPMValue { get; set; }

        public string UpdateDate { get; set; }

    }
}
