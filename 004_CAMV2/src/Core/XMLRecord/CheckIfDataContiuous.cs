using System;
using System.Collections.Generic;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Core.XMLRecord
{
    public static class CheckIfDataContiuous
    {
        public static void SetByMinute(List<MyComputer> dataList, int counts)
        {
            throw new NotImplementedException();
        }
    }
}
