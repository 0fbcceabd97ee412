/*
 * Plain data classes shaped for XmlSerializer: a ComponentStatus holds a recording window's start
 * and end times, a host name, and separate CPU and GPU lists of ComponentState entries, each with
 * a name, level and temperature. No property carries an XmlAttribute marker, so each one is
 * written as a child element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// 於XML記錄組件使用狀況
    /// </summary>
    public class ComponentState
    {
        private string _Name;
        private int _Level;
        private double _Temperature;

        public string Name { get => _Name; set => _Name = value; }
        public int Level { get => _Level; set => _Level = value; }
        public double Temperature { get => _Temperature; set => _Temperature = value; }
    }

    public class ComponentStatus
    {
        private DateTime _RecordTime_Start;
        private DateTime _RecordTime_End;
        private string _HostName;
        /// <summary>
        /// Both lists stay null until a caller assigns them.
        /// </summary>
        private List<ComponentState> _CPU;
        private List<ComponentState> _GPU;

        public DateTime RecordTime_Start { get => _RecordTime_Start; set => _RecordTime_Start = value; }
        public DateTime RecordTime_End { get => _RecordTime_End; set => _RecordTime_End = value; }
        public string HostName { get => _HostName; set => _HostName = value; }
        public List<ComponentState> CPU { get => _CPU; set => _CPU = value; }
        public List<ComponentState> GPU { get => _GPU; set => _GPU = value; }
    }
}
