using System;
using System.Collections.Generic;
using CAMV2.Core.XMLRecord;

namespace CAMV2.Hardware.Detect
{
    public class HuePlusControl
    {
        public static void SetAudioModeLight(string port, byte channel, byte mode, byte r, byte g, byte b, byte[] stripR, byte[] stripG, byte[] stripB)
        {
            throw new NotImplementedException();
        }

        public void ResetSmartModePreviRecord()
        {
            throw new NotImplementedException();
        }

        public void SetAllHuePlusSettings(List<HuePlusXmlStructure> settings, int componentCounts)
        {
            throw new NotImplementedException();
        }
    }
}
