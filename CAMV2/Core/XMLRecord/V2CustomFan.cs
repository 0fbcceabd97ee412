/*
 * Plain data record pairing a Name string with the SpeedTempCurve byte array.
 */
using System;

namespace CAMV2.Core.XMLRecord
{
    public class V2CustomFan
    {
        public String Name { get; set; }
        public byte[] SpeedTempCurve { get; set; }
    }
}
