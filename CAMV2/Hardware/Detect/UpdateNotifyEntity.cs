/*
 * An Azure table row keyed by account name as partition and host as row, with one string Data
 * column. The empty constructor lets the table library create instances when reading.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace CAMV2.Hardware.Detect
{
    public class UpdateNotifyEntity : TableEntity
    {
        public UpdateNotifyEntity(string accountName, string host)
        {
            this.PartitionKey = accountName;
            this.RowKey = host;
        }

        public UpdateNotifyEntity() { }

        string data;
        public string Data { get { return data; } set { data = value; } }
    }
}
