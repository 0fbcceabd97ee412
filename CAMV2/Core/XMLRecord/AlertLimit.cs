/*
 * Holds an upper and a lower alert value plus two status flags as a plain mutable object, which
 * AlertChangeArgs.Limit refers to.
 */
namespace CAMV2.Core.XMLRecord
{
    public class AlertLimit
    {
        private double _UpperAlertValue;
        /// <summary>
        /// Both bounds are stored as given, and nothing here compares them or requires the lower
        /// value to be below the upper one.
        /// </summary>
        private double _LowerAlertValue;
        private bool[] _IfPreviStatusInLimitArray;
        private bool _IfPreviStatusInLimit;

        public double UpperAlertValue
        {
            get
            {
                return _UpperAlertValue;
            }

            set
            {
                _UpperAlertValue = value;
            }
        }
        public double LowerAlertValue
        {
            get
            {
                return _LowerAlertValue;
            }

            set
            {
                _LowerAlertValue = value;
            }
        }
        /// <summary>
        /// Returns and stores the array itself rather than a copy, so every holder can change its
        /// elements, and it stays null until assigned.
        /// </summary>
        public bool[] IfPreviStatusInLimitArray
        {
            get
            {
                return _IfPreviStatusInLimitArray;
            }

            set
            {
                _IfPreviStatusInLimitArray = value;
            }
        }
        public bool IfPreviStatusInLimit
        {
            get
            {
                return _IfPreviStatusInLimit;
            }

            set
            {
                _IfPreviStatusInLimit = value;
            }
        }
    }
}
