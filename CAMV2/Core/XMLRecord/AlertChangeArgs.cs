/*
 * Carries the data for an alert-related event as a mutable EventArgs object, holding an alert
 * type, a name, a numeric value and an AlertLimit. Type, name and value each have a matching
 * Modifications property of the same type, so a handler can read two sets side by side. Nothing in
 * this class links or compares the two sets.
 */
using System;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    public class AlertChangeArgs : EventArgs
    {
        /// <summary>
        /// Holds the enum's zero value until something assigns it, and so does _ModificationsType.
        /// </summary>
        private DataXMLRecord.AlertType _Type;
        private DataXMLRecord.AlertType _ModificationsType;
        private string _Name;
        private string _ModificationsName;
        private double _Value;
        private double _ModificationsValue;
        /// <summary>
        /// Holds a reference and is null until set, so a handler sees the same AlertLimit object
        /// the sender assigned, and any change made through it reaches that object.
        /// </summary>
        private AlertLimit _Limit;


        public DataXMLRecord.AlertType Type
        {
            get
            {
                return _Type;
            }

            set
            {
                _Type = value;
            }
        }
        public DataXMLRecord.AlertType ModificationsType
        {
            get
            {
                return _ModificationsType;
            }

            set
            {
                _ModificationsType = value;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
            }
        }
        public string ModificationsName
        {
            get
            {
                return _ModificationsName;
            }

            set
            {
                _ModificationsName = value;
            }
        }
        public double Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
            }
        }
        public double ModificationsValue
        {
            get
            {
                return _ModificationsValue;
            }

            set
            {
                _ModificationsValue = value;
            }
        }
        public AlertLimit Limit
        {
            get
            {
                return _Limit;
            }

            set
            {
                _Limit = value;
            }
        }


    }
}
