using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Microsoft.WindowsAzure.Storage.Table;

namespace AzureGPUDB
{
    /// <summary>
    /// Reads the NVIDIA rows of the GPU database, the table "NVIDIAGPU" of the storage account named
    /// by the appSettings key "StorageConnectionString". A row's RowKey is the GPU name as the
    /// sensors give it, without the "NVIDIA " prefix.
    /// </summary>
    public static class NVIDIAGpuDBHelper
    {
        /// <summary>
        /// PCI subsystem vendor IDs of graphics card makers.
        /// </summary>
        private static readonly Dictionary<string, string> Vendors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "1002", "AMD" },
            { "1028", "Dell" },
            { "103C", "HP" },
            { "1043", "ASUS" },
            { "107D", "Leadtek" },
            { "10B0", "Gainward" },
            { "10DE", "NVIDIA" },
            { "1458", "Gigabyte" },
            { "1462", "MSI" },
            { "148C", "PowerColor" },
            { "1569", "Palit" },
            { "1682", "XFX" },
            { "174B", "Sapphire" },
            { "17AA", "Lenovo" },
            { "1849", "ASRock" },
            { "196E", "PNY" },
            { "19DA", "ZOTAC" },
            { "1B4C", "GALAX" },
            { "1DA2", "Sapphire" },
            { "3842", "EVGA" },
            { "7377", "Colorful" }
        };

        /// <summary>
        /// The card maker's name for a PCI subsystem vendor ID (four hex digits), or null for an
        /// unknown one.
        /// </summary>
        public static string GetVendor(string vendorCode)
        {
            string vendor;
            return Vendors.TryGetValue(vendorCode, out vendor) ? vendor : null;
        }

        /// <summary>
        /// The row of the GPU with this name, or null when the table has none.
        /// </summary>
        public static NVIDIAGPU GetGPUInfo(string name)
        {
            return GpuTable.Find<NVIDIAGPU>("NVIDIAGPU",
                TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, name));
        }
    }

    /// <summary>
    /// Reads the AMD rows of the GPU database, the table "AMDGPU": a row's PartitionKey is the
    /// GPU's vendor ID and its RowKey the GPU name, both as the sensors give them.
    /// </summary>
    public static class AMDGpuDBHelper
    {
        /// <summary>
        /// The row of the GPU with this vendor ID and name, or null when the table has none.
        /// </summary>
        public static AMDGPU GetGPUInfo(string vendorId, string name)
        {
            return GpuTable.Find<AMDGPU>("AMDGPU", TableQuery.CombineFilters(
                TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, vendorId),
                TableOperators.And,
                TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, name)));
        }
    }

    internal static class GpuTable
    {
        /// <summary>
        /// The first row of the table that matches the filter, or null. A missing table or an
        /// unreachable service throws the client's StorageException at once: the detector looks
        /// a GPU up on every pass until it is found, so a failed request is not retried.
        /// </summary>
        public static T Find<T>(string tableName, string filter) where T : ITableEntity, new()
        {
            CloudTableClient client = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnectionString"]).CreateCloudTableClient();
            client.DefaultRequestOptions.RetryPolicy = new NoRetry();
            CloudTable table = client.GetTableReference(tableName);
            return table.ExecuteQuery(new TableQuery<T>().Where(filter).Take(1)).FirstOrDefault();
        }
    }
}
