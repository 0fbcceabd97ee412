/*
 * Holds one GPU's specifications as an Azure Table storage row, with each public property becoming
 * a column.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace AzureGPUDB
{
    /// <summary>
    /// TableEntity supplies the PartitionKey and RowKey that together identify each row.
    /// </summary>
    public class AMDGPU : TableEntity
    {
        public string Die { get; set; }
        public string GPU { get; set; }
        public string Process { get; set; }
        public int ROP { get; set; }
        public int TMU { get; set; }
        public int TDP { get; set; }
        public int Shaders { get; set; }
        public int MemoryBus { get; set; }
        public string Name { get; set; }
        public String Identity { get; set; }
    }
}
