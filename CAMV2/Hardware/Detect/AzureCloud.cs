using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using CAMV2.Core.XMLRecord;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Azure table storage of the account's data, in the storage account named by the appSettings
    /// key "StorageConnectionString".
    /// </summary>
    public class AzureCloud : ICloudStorageProvider
    {
        public static bool IsAzureUpdate = false;

        /// <summary>
        /// The newest row time seen in each account's partition of "ComputersRecord".
        /// </summary>
        private static Dictionary<string, DateTimeOffset> _computersRecordSeen = new Dictionary<string, DateTimeOffset>();

        /// <summary>
        /// A failed request is not retried: the callers wait for the answer (hub calls, the
        /// account's PC list).
        /// </summary>
        private static CloudTable GetTable(string tableName)
        {
            CloudTableClient client = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnectionString"]).CreateCloudTableClient();
            client.DefaultRequestOptions.RetryPolicy = new NoRetry();
            return client.GetTableReference(tableName);
        }

        /// <summary>
        /// Whether the account's PC list may have changed since the last call for that account: the
        /// rows written in the account's partition of the table "ComputersRecord" mark each change.
        /// Without such rows, or when they cannot be read, the list is taken as changed.
        /// </summary>
        public static bool IsComputersRecordChange(string mailAddress)
        {
            try
            {
                var filter = TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, mailAddress);
                var rows = GetTable("ComputersRecord").ExecuteQuery(new TableQuery<UpdateNotifyEntity>().Where(filter)).ToList();
                if (rows.Count == 0)
                    return true;

                DateTimeOffset newest = rows.Max(a => a.Timestamp);
                lock (_computersRecordSeen)
                {
                    DateTimeOffset seen;
                    if (_computersRecordSeen.TryGetValue(mailAddress, out seen) && seen == newest)
                        return false;
                    _computersRecordSeen[mailAddress] = newest;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
                return true;
            }
        }

        /// <summary>
        /// Stores the settings as JSON in the table named by component, in the row of the signed-in
        /// account (the first one saved in Accounts.xml) and this host. With nobody signed in
        /// nothing is sent. The settings carry their own update date.
        /// </summary>
        public static void UploadComponentSettings<T>(T settings, string hostName, string component, string updateDate)
        {
            try
            {
                var accountList = new List<LoginAccountXmlStructure>();
                XMLProcessHelper.LoadXMLRecord(ref accountList, LoginAccountAPI.AccountsPath, LoginAccountAPI.AccountsPathDamaged);
                if (accountList.Count == 0 || string.IsNullOrEmpty(accountList[0].Account))
                    return;

                CloudTable table = GetTable(component);
                table.CreateIfNotExists();
                var row = new UpdateNotifyEntity(accountList[0].Account, hostName) { Data = JsonConvert.SerializeObject(settings) };
                table.Execute(TableOperation.InsertOrReplace(row));
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }

        /// <summary>
        /// Not used: nothing in the program calls the provider's uploads.
        /// </summary>
        public void UploadCloudBlobByDay(HardwareDetector.Computer computer, ref string lastUploadDay)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used: nothing in the program calls the provider's uploads.
        /// </summary>
        public void UploadCloudBlobByHour(HardwareDetector.Computer computer, ref string lastUploadDay)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not used: nothing in the program calls the provider's uploads.
        /// </summary>
        public void UploadProfileTable(HardwareDetector.Computer computer, string partitiokey, string rowkey)
        {
            throw new NotImplementedException();
        }
    }
}
