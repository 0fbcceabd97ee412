using System;
using System.Collections.Generic;
using CAMV2.Hardware.Detect;

namespace CAMV2.Core.XMLRecord
{
    public class GraphXMLRecord : IXMLprocess
    {
        public void SaveXML(GraphXMLStructure _aNode, HardwareDetector.Computer _detectComputer)
        {
            throw new NotImplementedException();
        }

        public void GetPeriodPoints(string selection, int period, List<GraphXMLStructure> _periodList, HardwareDetector.Computer _detectComputer)
        {
            throw new NotImplementedException();
        }

        public void InsertNoDataPoint(List<GraphXMLStructure> _periodList, string selection, int period, HardwareDetector.Computer _detectComputer)
        {
            throw new NotImplementedException();
        }

        public void ClearOldRawData()
        {
            throw new NotImplementedException();
        }
    }
}
