/*
 * Declares the contracts for saving a GraphXMLStructure node, either together with a detected
 * computer or through a storage provider. It also declares one for filling a caller's list with
 * the points of a chosen period.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CAMV2.Core.XMLRecord
{
    interface IXMLprocess
    {
        void SaveXML(GraphXMLStructure _aNode, CAMV2.Hardware.Detect.HardwareDetector.Computer _detectComputer);
        void GetPeriodPoints(string selection, int period, List<GraphXMLStructure> _periodList, CAMV2.Hardware.Detect.HardwareDetector.Computer _detectComputer);
    }
    public interface IGraphStructureStorageProvider
    {
        void Save(GraphXMLStructure _aNode);
    }
}
