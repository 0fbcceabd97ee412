/*
 * Defines an Azure table entity with no properties beyond inherited TableEntity fields.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace CAMV2.Hardware.Detect
{
    public class DataUpdateRoadmapEntity : TableEntity
    {
        /// <summary>
        /// The table client needs a public parameterless constructor to materialize query results.
        /// </summary>
        public DataUpdateRoadmapEntity() { }
    }
}
