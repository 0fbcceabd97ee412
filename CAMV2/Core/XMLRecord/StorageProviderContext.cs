/*
 * Holds the process-wide graph storage provider, set to the XML-based implementation by default.
 */
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
namespace CAMV2.Core.XMLRecord
{
    public static class StorageProviderContext
    {
        public static IGraphStructureStorageProvider _graphStructureStorageProvider = new XmlGraphStructureStorageProvider();
    }
}
