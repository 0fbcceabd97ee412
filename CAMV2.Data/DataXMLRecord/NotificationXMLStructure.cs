using System;

namespace DataXMLRecord
{
    /// <summary>
    /// One entry of NotificationRecords.xml: an alert, or the record that the list was cleared.
    /// Property names are the XML element names.
    /// </summary>
    [Serializable]
    public class NotificationXMLStructure
    {
        public AlertType Type { get; set; }

        /// <summary>
        /// Name of the device or reading the alert is about (CPU, disk, cooler name); null for a
        /// clearing record.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The reading that left its limits.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// The limit the reading passed: the upper one when the reading is above it, else the
        /// lower one.
        /// </summary>
        public double LimitValue { get; set; }

        /// <summary>
        /// Language of the notification settings when the entry was recorded, for the text shown.
        /// </summary>
        public string Language { get; set; }

        public DateTime Time { get; set; }
    }
}
