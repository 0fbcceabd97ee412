/*
 * Most of these tests talk to the storage account in the "StorageConnectionString" setting. The
 * exception is ComputersRecord and the row checks, which use it indirectly through the project's
 * code. AzuriteFactAttribute skips a test when the Azurite setting is missing. It also skips a
 * test with Server set when it has no network namespace of its own. One test drives the server
 * program through hub calls. The others call AzureCloud and the hardware detector in this process,
 * with BasePath as the current folder and the sensor file in the test's own folder. Table and
 * RowData read rows back by account (the partition) and host (the row). SaveAccounts writes the
 * Accounts.xml that decides which account, if any, uploads go to.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using AzureGPUDB;
using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using Xunit;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Tests
{
    /// <summary>
    /// A test that needs the local storage service, Azurite, which build-and-test.sh starts; with
    /// Server set it also starts the server program (see ServerFactAttribute).
    /// </summary>
    public sealed class AzuriteFactAttribute : FactAttribute
    {
        public AzuriteFactAttribute()
        {
            // Skip is set only when the Azurite variable is missing. A null Skip lets the test
            // run.
            if (Environment.GetEnvironmentVariable("CAMV2_TEST_AZURITE") == null)
                Skip = "needs Azurite: run ./build-and-test.sh";
        }

        private bool _server;

        public bool Server
        {
            get { return _server; }
            // C# sets named attribute arguments after the constructor has run. This setter
            // therefore sees the Azurite skip already decided, and keeps that message when both
            // variables are missing.
            set
            {
                _server = value;
                if (value && Skip == null && Environment.GetEnvironmentVariable("CAMV2_TEST_NETNS") == null)
                    Skip = "needs a network namespace of its own: run ./build-and-test.sh as root";
            }
        }
    }

    /// <summary>
    /// Settings upload and the GPU database against the storage account of the
    /// "StorageConnectionString" setting (this project's App.config and the server's: Azurite).
    /// </summary>
    public class CloudStorageTests : BasePathTest
    {
        private const string Account = "tester@example.com";

        public CloudStorageTests()
        {
            // DetectGpus writes the sensor lines to this file before each detection.
            SetSetting("CAMV2_SENSORS_FILE", Path.Combine(_folder, "sensors.txt"));
        }

        public override void Dispose()
        {
            // AccountsPath is relative, so it is removed from BasePath. That only works while
            // base.Dispose has not yet restored the old current folder, which is why the order
            // matters. File.Delete does nothing when the file does not exist.
            File.Delete(LoginAccountAPI.AccountsPath);
            base.Dispose();
        }

        private static CloudTable Table(string name)
        {
            CloudTable table = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnectionString"])
                .CreateCloudTableClient().GetTableReference(name);
            // The table is created if it is missing, so that reads on a fresh Azurite find an
            // empty table.
            table.CreateIfNotExists();
            return table;
        }

        private static string RowData(string table, string account, string host)
        {
            // Rows are keyed with the account as partition and the host as row. With no row,
            // Result is null and so is the returned data.
            var row = (UpdateNotifyEntity)Table(table).Execute(TableOperation.Retrieve<UpdateNotifyEntity>(account, host)).Result;
            return row?.Data;
        }

        /// <summary>
        /// Accounts.xml as sign-in leaves it (the account first) or sign-out ("" first).
        /// </summary>
        private static void SaveAccounts(string folder, params string[] accounts)
        {
            // The order of the arguments becomes the order of the elements. The signed-in account
            // comes first, "" comes first after sign-out.
            var list = accounts.Select(a => new LoginAccountXmlStructure { Account = a }).ToList();
            using (var writer = new StreamWriter(Path.Combine(folder, LoginAccountAPI.AccountsPath)))
                new System.Xml.Serialization.XmlSerializer(typeof(List<LoginAccountXmlStructure>)).Serialize(writer, list);
        }

        [AzuriteFact(Server = true)]
        public void NotificationSettersLeaveTheSignedInAccountsRowsInStorage()
        {
            // The sensor text is empty, and Accounts.xml is prepared with the account signed in
            // before the server starts.
            using (var server = new ServerProcess("", prepare: folder => SaveAccounts(folder, Account)))
            using (var connection = new HubConnection(ServerProcess.LocalUrl))
            {
                var hub = connection.CreateHubProxy("ComputerHub");
                string host = null;
                // The ?? keeps the host name from the first report and ignores the later ones.
                hub.On<MyComputer>("Report", report => host = host ?? report.NetStatus.HostName);
                connection.Start().Wait();
                hub.Invoke("StartReport").Wait();
                // The test waits at most 100 × 100 ms = 10 s for a report.
                for (int i = 0; i < 100 && host == null; i++)
                    Thread.Sleep(100);
                Assert.NotNull(host);

                // The rows are read right after each Wait, so each setter must have finished its
                // upload before its hub call returns.
                hub.Invoke("SetNotificationSettings", new NotificationSettingXMLStructure { Language = "ENGLISH", CpuLoadUpperLimit = 77, UpdateDate = "2024-05-01" }).Wait();
                hub.Invoke("SetGridNotificationSettings", new List<GridNotifySettingXMLStructure> { new GridNotifySettingXMLStructure { NameAndPort = "Grid", WattUpperLimit = 42, UpdateDate = "2024-05-02" } }).Wait();
                hub.Invoke("SetKrakenNotificationSettings", new List<KrakenNotifySettingXMLStructure> { new KrakenNotifySettingXMLStructure { NameAndPort = "Kraken", PumpRpmLowerLimit = 900, UpdateDate = "2024-05-03" } }).Wait();

                // The basic row holds one JSON object, and the grid and kraken rows hold JSON
                // lists.
                var basic = JsonConvert.DeserializeObject<NotificationSettingXMLStructure>(RowData("BasicNotification", Account, host));
                Assert.Equal(77, basic.CpuLoadUpperLimit);
                Assert.Equal("2024-05-01", basic.UpdateDate);
                var grid = JsonConvert.DeserializeObject<List<GridNotifySettingXMLStructure>>(RowData("GridNotification", Account, host));
                Assert.Equal(42, grid.Single().WattUpperLimit);
                var kraken = JsonConvert.DeserializeObject<List<KrakenNotifySettingXMLStructure>>(RowData("KrakenNotification", Account, host));
                Assert.Equal(900, kraken.Single().PumpRpmLowerLimit);
            }
        }

        [AzuriteFact]
        public void UploadSendsNothingWhileNobodyIsSignedIn()
        {
            // A fresh host name keeps rows from earlier runs out of the query.
            string host = "host-" + Guid.NewGuid().ToString("N");
            var settings = new List<KrakenNotifySettingXMLStructure> { new KrakenNotifySettingXMLStructure { PumpRpmLowerLimit = 1 } };

            // Never signed in, then signed out: no row under any account.
            AzureCloud.UploadComponentSettings(settings, host, "KrakenNotification", null);
            // With "" first the account counts as signed out, even though it is listed second.
            SaveAccounts(GlobalSettings.BasePath, "", Account);
            AzureCloud.UploadComponentSettings(settings, host, "KrakenNotification", null);
            // The filter is on RowKey only, so it searches every account's partition.
            var filter = TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, host);
            Assert.Empty(Table("KrakenNotification").ExecuteQuery(new TableQuery<UpdateNotifyEntity>().Where(filter)));

            // With the account first, the row holds exactly the JSON of the settings list.
            SaveAccounts(GlobalSettings.BasePath, Account, "");
            AzureCloud.UploadComponentSettings(settings, host, "KrakenNotification", null);
            Assert.Equal(JsonConvert.SerializeObject(settings), RowData("KrakenNotification", Account, host));
        }

        [AzuriteFact]
        public void ComputersRecordChangesWithTheAccountsRowsOrWhenThereAreNone()
        {
            // A fresh account starts with no rows, and that already counts as a change.
            string account = Guid.NewGuid().ToString("N") + "@example.com";
            Assert.True(AzureCloud.IsComputersRecordChange(account));

            CloudTable table = Table("ComputersRecord");
            table.Execute(TableOperation.InsertOrReplace(new UpdateNotifyEntity(account, "pc1") { Data = "1" }));
            // The first check after a row appears reports a change. A second check with nothing
            // new must not, so the call keeps what it saw between calls.
            Assert.True(AzureCloud.IsComputersRecordChange(account));
            Assert.False(AzureCloud.IsComputersRecordChange(account));

            Thread.Sleep(10);
            // Replacing the row with new Data must count as a change again.
            table.Execute(TableOperation.InsertOrReplace(new UpdateNotifyEntity(account, "pc1") { Data = "2" }));
            Assert.True(AzureCloud.IsComputersRecordChange(account));
        }

        /// <summary>
        /// Builds ten sensor lines for one GPU: temperature 55, load 20, the max clocks, memory
        /// facts, and both vendor IDs. The tests expect rates from a core clock of 1500. For
        /// example, with 64 ROPs the pixel rate is 1500 × 64 / 1e6 = 0.096.
        /// </summary>
        private static string GpuLines(string type, string name, string vendorId, string subVendorId)
        {
            string gpu = type + " | " + name + " | ";
            return gpu + "Temperature | GPU Core | 55\n" +
                gpu + "Load | GPU Core | 20\n" +
                gpu + "Info | Core Clock(Max) | 1500000\n" +
                gpu + "Info | Memory Clock(Max) | 5000000\n" +
                gpu + "Info | Memory Size | 8192\n" +
                gpu + "Info | Memory Bandwidth | 256\n" +
                gpu + "Info | Bios Version | 1.0\n" +
                gpu + "Info | Driver Version | 2.0\n" +
                gpu + "Info | VendorID | " + vendorId + "\n" +
                gpu + "Info | SubVendorID | " + subVendorId + "\n";
        }

        private GPU[] DetectGpus(string sensors)
        {
            // The lines are written first, because the file named by CAMV2_SENSORS_FILE is where
            // detection reads them.
            File.WriteAllText(Path.Combine(_folder, "sensors.txt"), sensors);
            // Components are built once, and the host address is set before Update fills in the
            // GPU values.
            var computer = new HardwareDetector.Computer();
            computer.SetSDK(new CPUIDSDK());
            computer.BuildAllComponents();
            computer._aComputer.NetStatus.HostIP = "127.0.0.1";
            computer.Update();
            return computer._aComputer.GPUs;
        }

        [AzuriteFact]
        public void NvidiaGpuCarriesItsRowsFactsAndAnUnknownOneNone()
        {
            // NVIDIA rows are keyed by series (the partition) and model name (the row). The row
            // name lacks the "NVIDIA " prefix that the detected name carries.
            Table("NVIDIAGPU").Execute(TableOperation.InsertOrReplace(new NVIDIAGPU
            {
                PartitionKey = "GeForce 10", RowKey = "GeForce GTX 1080",
                GPU = "GP104", Process = "16 nm", RAM = "GDDR5X", ROP = 64, TMU = 160, TDP = 180, MemoryBus = 256
            }));

            // The second GPU's name has no row, so it must get zeros and nulls.
            GPU[] gpus = DetectGpus(GpuLines("GpuNvidia", "NVIDIA GeForce GTX 1080", "1B80", "85A11043")
                + GpuLines("GpuNvidia", "NVIDIA GeForce GT 0000", "1B81", "0000FFFF"));

            // The facts come only from the row, so the unknown GPU keeps its defaults.
            Assert.Equal(new[] { 180, 0 }, gpus.Select(a => a.TDP));
            Assert.Equal(new[] { "GP104", null }, gpus.Select(a => a.CodeName));
            Assert.Equal(new[] { "16 nm", null }, gpus.Select(a => a.Technology));
            Assert.Equal(new[] { 256, 0 }, gpus.Select(a => a.BusWidth));
            Assert.Equal("GDDR5X", gpus[0].MemoryType);
            Assert.Equal(new[] { 1500 * 64 / 1e6, 0 }, gpus.Select(a => a.PixelRate));
            Assert.Equal(new[] { 1500 * 160 / 1e6, 0 }, gpus.Select(a => a.TextureRate));
            // The expected maker is read from the first GPU's sub-vendor ID, and the second ID
            // gives none.
            Assert.Equal(new[] { "ASUS", null }, gpus.Select(a => a.Manufacturer));
            // The temperature comes from the sensor lines, so both GPUs have it whether or not
            // they have a row.
            Assert.Equal(new[] { 55.0, 55.0 }, gpus.Select(a => a.Temperature));
        }

        [AzuriteFact]
        public void AmdGpuIsFoundByItsVendorIdAndName()
        {
            // AMD rows are keyed by vendor ID (the partition) and series name (the row). The
            // reference name comes from the row's Name.
            Table("AMDGPU").Execute(TableOperation.InsertOrReplace(new AMDGPU
            {
                PartitionKey = "67B0", RowKey = "AMD Radeon R9 200 Series", Name = "Radeon R9 290X",
                GPU = "Hawaii", Process = "28 nm", ROP = 64, TMU = 176, TDP = 290, Shaders = 2816, MemoryBus = 512
            }));
            // A row of the second GPU's name, for another vendor ID.
            Table("AMDGPU").Execute(TableOperation.InsertOrReplace(new AMDGPU
            {
                PartitionKey = "67EF", RowKey = "AMD Radeon RX 400 Series", Name = "Radeon RX 460", TDP = 75
            }));

            // The second GPU reports 67DF, while its name's row is filed under 67EF. A name match
            // alone is therefore not enough, and it gets no facts.
            GPU[] gpus = DetectGpus(GpuLines("GpuAti", "AMD Radeon R9 200 Series", "67B0", "0000174B")
                + GpuLines("GpuAti", "AMD Radeon RX 400 Series", "67DF", "0000174B"));

            Assert.Equal(new[] { "Radeon R9 290X", null }, gpus.Select(a => a.ReferenceName));
            Assert.Equal(new[] { 290, 0 }, gpus.Select(a => a.TDP));
            Assert.Equal(new[] { "Hawaii", null }, gpus.Select(a => a.CodeName));
            Assert.Equal(2816, gpus[0].Shaders);
            // 1500 × 176 / 1e6 = 0.264 for the matched card, and 0 for the other.
            Assert.Equal(new[] { 1500 * 176 / 1e6, 0 }, gpus.Select(a => a.TextureRate));
        }
    }
}
