/*
 * Describes one row of an Azure Table Storage table, holding a machine's host name, hardware, OS,
 * program version and language as string columns. Deriving from TableEntity supplies PartitionKey,
 * RowKey, Timestamp and ETag, and the storage library stores each public read/write property as a
 * column.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace CAMV2.Hardware.Detect
{
    public class Profile : TableEntity
    {
        private string hostName;
        private string cpu;
        private string motherBoard;
        private string gpu;
        private string hdd;
        private string ram;
        private string osVersion;
        private string camVersion;
        private string language;

        public Profile(string partitionKey, string rowKey)
        {
            this.PartitionKey = partitionKey;
            this.RowKey = rowKey;
        }

        /// <summary>
        /// The storage library needs a parameterless constructor to create entities when it reads
        /// rows back.
        /// </summary>
        public Profile() { }

        public string HostName { get { return hostName; } set { hostName = value; } }
        public string Cpu { get { return cpu; } set { cpu = value; } }
        public string MotherBoard { get { return motherBoard; } set { motherBoard = value; } }
        public string Gpu { get { return gpu; } set { gpu = value; } }
        public string Hdd { get { return hdd; } set { hdd = value; } }
        public string Ram { get { return ram; } set { ram = value; } }
        public string OsVersion { get { return osVersion; } set { osVersion = value; } }
        public string CamVersion { get { return camVersion; } set { camVersion = value; } }
        public string Language { get { return language; } set { language = value; } }
    }
}
