using System;
using CAMV2.Core.XMLRecord;

namespace CAMV2.Hardware.Detect
{
    public class GridControl
    {
        public void SetGridNotifySetting(GridNotifySettingXMLStructure setting, int which)
        {
            throw new NotImplementedException();
        }
    }
}
