using Microsoft.WindowsAzure.Storage.Table;

namespace AzureGPUDB
{
    /// <summary>
    /// One NVIDIA GPU row of the GPU database.
    /// </summary>
    public class NVIDIAGPU : TableEntity
    {
        public string GPU { get; set; }
        public string Process { get; set; }
        public string RAM { get; set; }
        public int ROP { get; set; }
        public int TMU { get; set; }
        public int TDP { get; set; }
        public int MemoryBus { get; set; }
    }
}
