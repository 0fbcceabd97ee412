/*
 * Logs a user into a cloud account and keeps that account's list of registered computers in step
 * with this PC. Login requests are WebClient GET calls to URLs read from app settings. Registering
 * users and computers, listing computers and deleting them go through custom APIs of a Mobile
 * Services client. Those API calls run in async void methods that report only through shared
 * static state (a Message's Status, PcDataOfAccount or the delete flags), so each public wrapper
 * takes _lock and polls that state every 500 ms for up to ten rounds. After a successful login the
 * account is saved to the local account list, this host's cloud link status is read, and
 * UpdateThisPcIpsForLatestAccount runs in the background to upload this host's addresses and link
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using CAMV2.Core.XMLRecord;
using System.Threading;
using System.Web;
using System.Configuration;

namespace CAMV2.Hardware.Detect
{
    /// <summary>
    /// Every member is static, so the login, the host data and the record cache are shared by the
    /// whole process, and several flags here double as signals between threads.
    /// </summary>
    public class LoginAccountAPI
    {
        /// <summary>
        /// Serialises the polling wrappers, the reload in GetAccountAllPcData and
        /// UpdateThisPcIpsForLatestAccount. A C# lock is reentrant on the same thread, so nested
        /// calls from UpdateThisPcIpsForLatestAccount into RegisterAccountThisPcData and
        /// GetAccountAllPcData do not block themselves. Work started with Task.Run waits until the
        /// holder releases it.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Local list of recent accounts, newest first, kept to at most two entries by
        /// SaveAccountIfNotExist; the damaged path is passed to the loader alongside it.
        /// </summary>
        public static string AccountsPath = "Accounts.xml";
        public static string AccountsPathDamaged = "Accounts_damaged.xml";
        /// <summary>
        /// This class only reads HostName, LocalHostIps, MacAddress and SubnetMask.
        /// WaitForHostDataReady polls until HostName and LocalHostIps are non-null, and cloud
        /// records are matched to this PC by HostName alone.
        /// </summary>
        public static string HostName = null;
        /// <summary>
        /// Filled from the cloud record whose host name equals HostName each time
        /// GetAllPcDataOfAccount reads the list, and copied into every upload by SetPcData.
        /// </summary>
        public static string HostNickname = null;
        /// <summary>
        /// Account holds the mail address of the last successful login and is the account
        /// UpdateHostNickName works on; UserName is cut at its first space for password logins.
        /// </summary>
        public static string Account = null;
        public static string UserName = null;
        public static string LocalHostIps = null;
        public static string MacAddress = null;
        public static string SubnetMask = null;
        /// <summary>
        /// Completion flags for the async delete calls: each is cleared before the request and set
        /// after the reply. UpdateSpecificPcOfAccount spins on the specific flag with no time
        /// limit, which is why the specific delete also sets it on failure.
        /// </summary>
        public static bool IfDeleteAccountAllPcDataOK = false;
        public static bool IfDeleteAccountSpecificPcDataOK = false;

        public static bool IfAnyAccountLogin = false;
        /// <summary>
        /// IfThisPcLinked is the link decision last computed for this host; IfSetThisPcLink is a
        /// one-shot request that UpdateThisPcIpsForLatestAccount consumes to re-upload this host
        /// even when its addresses are unchanged.
        /// </summary>
        public static bool IfThisPcLinked = false;
        public static bool IfSetThisPcLink = false;
        /// <summary>
        /// Holds one of the constants below, chosen by CheckLinkStatusInCloud to tell why it
        /// returned what it did. NeedConfirm is also uploaded as a LinkStatus value for a host
        /// newly added while a login is active.
        /// </summary>
        public static string LinkStatusContent = "";
        public const string HasData = "HasData";
        public const string NewAccount = "NewAccount";
        public const string NoAnyData = "NoAnyData";
        public const string NoLocalHostName = "NoLocalHostName";
        public const string NeedConfirm = "NeedConfirm";
        public const string ErrorOccur = "ErrorOccur";
        /// <summary>
        /// Sends the custom API calls (insertuser, registercomputer5, listcomputers and the two
        /// delete calls) to the service whose URL is read from the MobileServiceUrl app setting
        /// when the class is first used.
        /// </summary>
        public static MobileServiceClient _client = new MobileServiceClient(ConfigurationManager.AppSettings["MobileServiceUrl"], /*X-ZUMO-APPLICATION*/"<APPLICATION_KEY>");
        /// <summary>
        /// Set true when UpdateSpecificPcOfAccount gets "OK" from the register call; nothing in
        /// this class sets it back to false.
        /// </summary>
        public static bool ChangePCStatusDone = false;

        /// <summary>
        /// Values compared against the accountType argument. AuthenticateExternalUser has branches
        /// for Facebook and Google only, so any other value leaves Status null and the caller waits
        /// out its poll.
        /// </summary>
        public class AccountType
        {
            public const string CAM = "cam";
            public const string Facebook = "facebook";
            public const string Google = "google";
        }

        /// <summary>
        /// Shared cache of the account's computer records. Null means not yet loaded or a reload in
        /// progress; GetAllPcDataOfAccount assigns it only once the array is complete. Records are
        /// handed out by reference, so a caller that edits an element edits the cache.
        /// </summary>
        public static AccountPcData[] PcDataOfAccount = null;

        /// <summary>
        /// Set by SaveAccountIfNotExist just around its call to UpdateThisPcIpsForLatestAccount,
        /// which consumes it to treat this host's record as belonging to a freshly logged-in
        /// account.
        /// </summary>
        static bool _ifNewAccountLoginAtThisPc = false;
        /// <summary>
        /// Runs synchronously, since the GET blocks until the reply arrives. A reply status of
        /// "200" sets Status to "True", stores the token and records mailAddress and userName as
        /// the logged-in account. Any other status copies the server's message into Status. On an
        /// exception the error is logged and Status stays null.
        /// </summary>
        static void AuthenticateExternalUser(Message message, string mailAddress, string socialID, string userName, string accountType)
        {
            try
            {
                // Reset first because the caller treats null as still pending.
                message.Status = null;

                //API Requirement
                WebClient wc = new WebClient();
                // Each request sends the app key as the user name of a network credential with an
                // empty password.
                wc.Credentials = new NetworkCredential("<API_KEY>"/*AppKey*/, string.Empty);
                if (accountType == LoginAccountAPI.AccountType.Facebook)
                {
                    // The template from the AccountFacebookAuthUrl setting takes the mail address
                    // as {0} and the social ID as {1}; neither is URL-encoded here.
                    var response = wc.DownloadString(string.Format(ConfigurationManager.AppSettings["AccountFacebookAuthUrl"], mailAddress, socialID));
                    JObject o = JObject.Parse(response);
                    // Compared as text, so both a JSON number 200 and the string "200" count as
                    // success.
                    message.Status = o["status"].ToString() == "200" ? "True" : null;
                    if (message.Status == "True")
                    {
                        message.Token = o["token"].ToString();
                        Account = mailAddress;
                        UserName = userName;
                    }
                    else if (message.Status == null)
                    {
                        message.Status = o["message"].ToString();
                    }
                }
                else if (accountType == LoginAccountAPI.AccountType.Google)
                {
                    var response = wc.DownloadString(string.Format(ConfigurationManager.AppSettings["AccountGoogleAuthUrl"], mailAddress, socialID));

                    JObject o = JObject.Parse(response);
                    message.Status = o["status"].ToString() == "200" ? "True" : null;
                    if (message.Status == "True")
                    {
                        message.Token = o["token"].ToString();
                        Account = mailAddress;
                        UserName = userName;
                    }
                    else if (message.Status == null)
                    {
                        message.Status = o["message"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Same request-and-parse shape as AuthenticateExternalUser, but the password goes in the
        /// URL and the user name is looked up with a second request. AuthenticateAccount
        /// URL-encodes the password before it arrives here.
        /// </summary>
        static void AuthenticateUser(Message message, string mailAddress, string password)
        {
            try
            {
                message.Status = null;

                //API Requirement
                WebClient wc = new WebClient();
                wc.Credentials = new NetworkCredential("<API_KEY>"/*AppKey*/, string.Empty);

                // The AccountAuthUrl template takes the mail address as {0} and the already
                // encoded password as {1}.
                var response = wc.DownloadString(string.Format(ConfigurationManager.AppSettings["AccountAuthUrl"], mailAddress, password));
                JObject o = JObject.Parse(response);
                message.Status = o["status"].ToString() == "200" ? "True" : null;
                if (message.Status == "True")
                {
                    message.Token = o["token"].ToString();
                    Account = mailAddress;

                    //User ID
                    string sid = o.Value<string>("sid");
                    string token = o.Value<string>("token");
                    string userName = GetUserID(sid, token);
                    UserName = userName;
                    // Keeps only the part before the first space, e.g. "Ann Lee" is stored as
                    // "Ann".
                    UserName = CutSpaceOfUserName(UserName);
                }
                else if (message.Status == null)
                {
                    message.Status = o["message"].ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Returns the characters before the first space. Worked cases: "Ann Lee" gives "Ann"; "
        /// Ann" gives null because tempName is never assigned; an empty string also gives null;
        /// null is returned unchanged.
        /// </summary>
        static string CutSpaceOfUserName(string userName)
        {
            if (userName != null)
            {
                string tempName = null;
                for(int i=0;i<userName.Length;i++)
                {
                    if (userName[i] != ' ')
                        tempName = (tempName + userName[i].ToString());
                    else if(userName[i] == ' ')
                    {
                        break;
                    }
                }
                return tempName;
            }
            return userName;
        }
        /// <summary>
        /// Returns the username field when the reply's status is 200, otherwise null. Any
        /// exception, including a network or parse failure, also yields null.
        /// </summary>
        static string GetUserID(string sid, string token)
        {
            try
            {
                WebClient wc = new WebClient();
                wc.Credentials = new NetworkCredential("<API_KEY>"/*AppKey*/, string.Empty);

                var response = wc.DownloadString(string.Format(ConfigurationManager.AppSettings["AccountUserUrl"], sid, token));
                JObject o = JObject.Parse(response);
                if (o.Value<int>("status") == 200)
                    return o.Value<string>("username");
                return null;
            }
            catch 
            {
                return null;
            }
        }
        /// <summary>
        /// Async void, so the caller cannot await it; RegisterAccount sees the outcome only when
        /// Status turns non-null. The server's message becomes Status. If the call throws, Status
        /// stays null and the caller gives up after its ten polls.
        /// </summary>
        private async static void RegisterUser(Message message, string mailAddress, string password)
        {

            try
            {

                message.Status = null;

                var result = await _client.InvokeApiAsync("insertuser", System.Net.Http.HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "email", mailAddress},
                    { "password", password },
                });

                var rawResult = result.Root.ToString();
                var obj = JObject.Parse(rawResult);
                message.Status = obj["message"].ToString();
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }

        }

        /// <summary>
        /// Sends one computer record to registercomputer5 and stores the server's message in
        /// Status; UpdateSpecificPcOfAccount treats "OK" as success. Null MAC, netmask, link status
        /// and nickname are sent as empty strings, ips and hostname are sent as given, and iptype
        /// is always "0".
        /// </summary>
        private async static void RegisterPcDataOfAccount(Message message, string mailAddress, string ips,
            string hostName, string macaddr, string subnetMask, string linkStatus, string hostNickname)
        {

            try
            {

                message.Status = null;

                var result = await _client.InvokeApiAsync("registercomputer5", System.Net.Http.HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "email", mailAddress},
                    { "ips", ips},
                    { "hostname", hostName},
                    { "macaddr", macaddr == null ? "" : macaddr },
                    { "iptype", "0" },
                    { "netmask", subnetMask  == null ? "" : subnetMask},
                    { "linkstatus", linkStatus  == null ? "" : linkStatus},
                    { "hostnickname", hostNickname  == null ? "" : hostNickname},
                });

                var rawResult = result.Root.ToString();
                var obj = JObject.Parse(rawResult);
                message.Status = obj["message"].ToString();
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }

        }
        /// <summary>
        /// Loads every computer record of the account from listcomputers, parsing the reply root as
        /// a JSON array. Each item must carry id, ips, email and hostname, because a missing one
        /// throws; the other four fields fall back to an empty string. A throw leaves
        /// PcDataOfAccount null, so GetAccountAllPcData waits out its timeout and returns null.
        /// </summary>
        private async static void GetAllPcDataOfAccount(string mailAddress)
        {
            try
            {
                // Cleared first so pollers can tell a fresh result from the previous one.
                PcDataOfAccount = null;

                var result = await _client.InvokeApiAsync("listcomputers", System.Net.Http.HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "email", mailAddress},
                });

                var rawResult = result.Root.ToString();

                //Get All PC Data
                var enu = JsonConvert.DeserializeObject<JArray>(rawResult);
                // An empty array is a valid result: PcDataOfAccount becomes a zero-length array,
                // which ends the poll but leaves HostNickname untouched.
                int allPCDataCounts = enu.Count;
                //Filled first, then handed over: the callers poll PcDataOfAccount for non-null
                AccountPcData[] pcDataOfAccount = new AccountPcData[allPCDataCounts];
                for (int i = 0; i < allPCDataCounts; i++)
                {
                    pcDataOfAccount[i] = new AccountPcData();
                    var item = enu[i];
                    pcDataOfAccount[i].Id = item["id"].ToString();
                    pcDataOfAccount[i].Ips = item["ips"].ToString();
                    pcDataOfAccount[i].Email = item["email"].ToString();
                    pcDataOfAccount[i].HostName = item["hostname"].ToString();
                    pcDataOfAccount[i].MacAddress = item["macaddr"] == null ? "" : item["macaddr"].ToString();
                    pcDataOfAccount[i].SubnetMask = item["netmask"] == null ? "" : item["netmask"].ToString();
                    pcDataOfAccount[i].LinkStatus = item["linkstatus"] == null ? "" : item["linkstatus"].ToString();
                    pcDataOfAccount[i].HostNickname = item["hostnickname"] == null ? "" : item["hostnickname"].ToString();

                    // Picks up this PC's nickname from the cloud; with duplicate host names the
                    // last match wins.
                    if (pcDataOfAccount[i].HostName == HostName)
                        HostNickname = pcDataOfAccount[i].HostNickname;
                }
                PcDataOfAccount = pcDataOfAccount;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// The flag is cleared before the first await, so it is already false when control returns
        /// to the caller. It turns true only if deleteusercomputers2 answers, and stays false after
        /// an exception.
        /// </summary>
        public async static void DeleteAllPcDataOfAccount(string mailAddress)
        {
            try
            {
                //Set false first
                IfDeleteAccountAllPcDataOK = false;

                var result = await _client.InvokeApiAsync("deleteusercomputers2", System.Net.Http.HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "email", mailAddress},
                });

                var rawResult = result.Root.ToString();

                //Set true
                IfDeleteAccountAllPcDataOK = true;
            }
            catch
            {

            }
        }
        /// <summary>
        /// The flag is cleared synchronously before the first await, so a caller that spins on it
        /// right after the call cannot see a stale true. It is set true on both success and
        /// failure, which lets UpdateSpecificPcOfAccount move on to the re-register either way.
        /// </summary>
        public async static void DeleteSpecificPcDataOfAccount(string mailAddress, string hostName)
        {
            try
            {
                //Set false first
                IfDeleteAccountSpecificPcDataOK = false;

                var result = await _client.InvokeApiAsync("deleteusercomputer2", System.Net.Http.HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "email", mailAddress},
                    { "hostname", hostName},
                });

                var rawResult = result.Root.ToString();

                //Set True
                IfDeleteAccountSpecificPcDataOK = true;
            }
            catch
            {
                IfDeleteAccountSpecificPcDataOK = true;
            }
        }
        /// <summary>
        /// Replaces one computer record by deleting it by host name and registering aPcData again.
        /// The register is tried once, then retried while the reply is not "OK": with
        /// timeRepeatCounter at 0, 1 and 2 it retries, at 3 it stops, so four attempts in all, each
        /// of which may itself wait up to five seconds.
        /// </summary>
        private static void UpdateSpecificPcOfAccount(string email, string hostName, AccountPcData aPcData)
        {
            try
            {
                DeleteSpecificPcDataOfAccount(email, hostName);
                //Wait for delete done
                while (!IfDeleteAccountSpecificPcDataOK)
                {
                    // Spins in 200 ms steps; DeleteSpecificPcDataOfAccount sets the flag on both
                    // outcomes, so this ends once its request returns or fails.
                    Thread.Sleep(200);
                    continue;
                }

                var msg = RegisterAccountThisPcData(
                        new Message(),
                        aPcData.Email,
                        aPcData.Ips,
                        aPcData.HostName,
                        aPcData.MacAddress,
                        aPcData.SubnetMask,
                        aPcData.LinkStatus, aPcData.HostNickname);

                int timeRepeatCounter = 0;
                // A 300 ms pause follows the first attempt, and 400 ms follows each retry.
                Thread.Sleep(300);
                while (msg != "OK")
                {
                    if(timeRepeatCounter>2)
                    {
                        break;
                    }
                    msg = RegisterAccountThisPcData(
                        new Message(),
                        aPcData.Email,
                        aPcData.Ips,
                        aPcData.HostName,
                        aPcData.MacAddress,
                        aPcData.SubnetMask,
                        aPcData.LinkStatus, aPcData.HostNickname);
                    Thread.Sleep(400);
                    timeRepeatCounter++;
                }
                if (msg == "OK")
                    ChangePCStatusDone = true;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Works on the logged-in Account. The matched record belongs to the cached
        /// PcDataOfAccount, so the new nickname shows in the cache at once, before the upload
        /// finishes. A host name with no record does nothing.
        /// </summary>
        public static void UpdateHostNickName(string hostName, string hostNickname)
        {
            try
            {
                AccountPcData[] allPcDataOfAccount = null;
                allPcDataOfAccount = GetAccountAllPcData(Account);

                //Protect1
                if (allPcDataOfAccount == null)
                    allPcDataOfAccount = GetAccountAllPcData(Account);

                //Determine to update which device
                if (allPcDataOfAccount != null)
                {
                    foreach (var pcdata in allPcDataOfAccount)
                    {
                        //Find this host
                        if (pcdata.HostName == hostName)
                        {
                            pcdata.HostNickname = hostNickname;
                            UpdateSpecificPcOfAccount(Account, pcdata.HostName, pcdata);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Marks the record of hostName as "False" and re-uploads it through
        /// UpdateSpecificPcOfAccount. If both fetches return null, the foreach throws and the error
        /// is only logged.
        /// </summary>
        public static void UnlinkSpecificPcOfAccount(string email, string hostName)
        {
            try
            {
                AccountPcData[] allPcDataOfAccount = null;
                allPcDataOfAccount = GetAccountAllPcData(email);

                //Protect1
                if (allPcDataOfAccount == null)
                    allPcDataOfAccount = GetAccountAllPcData(email);

                //Determine to update which device
                foreach (var pcdata in allPcDataOfAccount)
                {
                    //Find this host
                    if (pcdata.HostName == hostName)
                    {
                        pcdata.LinkStatus = "False";
                        UpdateSpecificPcOfAccount(email, hostName, pcdata);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Removes this host's record from the account at index 0 of accountList, which must hold
        /// at least one entry. Returns without a request if HostName or LocalHostIps is still null
        /// after the four-second wait. The delete is started but not waited for.
        /// </summary>
        public static void RevomeThisPcDataForPreviousAccount(List<LoginAccountXmlStructure> accountList)
        {
            try
            {
                WaitForHostDataReady();

                if (HostName == null || LocalHostIps == null)
                    return;


                DeleteSpecificPcDataOfAccount(accountList[0].Account, HostName);

            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Records mailAddress as the newest local account. If it is already first, nothing else
        /// happens. On an empty list this PC is first registered under the new account through
        /// FirstInitialAccountPC.
        /// </summary>
        public static void SaveAccountIfNotExist(string mailAddress)
        {
            try
            {
                _ifNewAccountLoginAtThisPc = false;

                //Load Account From XML
                List<LoginAccountXmlStructure> accountList = new List<LoginAccountXmlStructure>();
                accountList.Clear();
                XMLProcessHelper.LoadXMLRecord<LoginAccountXmlStructure>(ref accountList, AccountsPath, AccountsPathDamaged);

                //Add account to array first, add it to notepad while application is closed
                if (accountList.Count > 0)
                {
                    //If existed
                    if (accountList[0].Account == mailAddress)
                    {
                        return;
                    }
                }
                //This account first login, initial the pc
                else
                {
                    FirstInitialAccountPC(mailAddress);
                }


                // UpdateThisPcIpsForLatestAccount reads the list from the file, which still lacks
                // mailAddress here, so it works on the previous first account when there is one.
                // The flag is reset afterwards because that method can return before consuming it.
                _ifNewAccountLoginAtThisPc = true;
                UpdateThisPcIpsForLatestAccount();
                _ifNewAccountLoginAtThisPc = false;


                //If not existed
                accountList.Insert(0, new LoginAccountXmlStructure()
                {
                    Account = mailAddress
                });

                //Try to delete the same account and not in 2 records
                while (accountList.Count >= 3)
                    accountList.RemoveAt(2);

                // By now the list holds at most two entries: [a, b] plus c became [c, a, b] and
                // then [c, a], while [a, c] plus c became [c, a, c] and the older c was dropped.
                XMLProcessHelper.SaveXMLRecord<LoginAccountXmlStructure>(accountList, AccountsPath);
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Waits up to 20 rounds of 200 ms, about four seconds, for HostName and LocalHostIps. It
        /// returns either way, so each caller checks them again.
        /// </summary>
        static void WaitForHostDataReady()
        {
            int timeCounter = 0;
            while (HostName == null || LocalHostIps == null)
            {
                if (timeCounter == 20)
                    return;
                System.Threading.Thread.Sleep(200);
                timeCounter++;
                continue;
            }
        }
        /// <summary>
        /// Appends a record for this host to a non-empty array, taking the email from element 0,
        /// and replaces the caller's reference with the longer array. The new record's link status
        /// comes from IfThisPcLinked, and that is what GetLinkedPcCounts later counts.
        /// </summary>
        static void AddThisNewPcData(ref AccountPcData[] allPcDataOfAccount)
        {
            //Add PC data
            List<AccountPcData> tempPCDataList = allPcDataOfAccount.ToList();
            tempPCDataList.Add(
                new AccountPcData()
                {
                    Email = allPcDataOfAccount[0].Email,
                    HostName = HostName,
                    Ips = LocalHostIps,
                    MacAddress = MacAddress,
                    SubnetMask = SubnetMask,
                    LinkStatus = IfThisPcLinked == true ? "True" : "False"
                });
            allPcDataOfAccount = tempPCDataList.ToArray();
        }
        /// <summary>
        /// Copies the uploaded fields into uploadPcDataOfAccount. Id is not copied, and the
        /// nickname always comes from the static HostNickname rather than from pcData.
        /// </summary>
        public static void SetPcData(AccountPcData pcData, ref AccountPcData uploadPcDataOfAccount)
        {
            uploadPcDataOfAccount.Email = pcData.Email;
            uploadPcDataOfAccount.HostName = pcData.HostName;
            uploadPcDataOfAccount.Ips = pcData.Ips;
            uploadPcDataOfAccount.MacAddress = pcData.MacAddress;
            uploadPcDataOfAccount.SubnetMask = pcData.SubnetMask;
            uploadPcDataOfAccount.LinkStatus = pcData.LinkStatus;
            uploadPcDataOfAccount.HostNickname = HostNickname;
        }
        /// <summary>
        /// Counts records whose LinkStatus is exactly "True"; "False", NeedConfirm or an empty
        /// status are not counted, and a null array gives 0.
        /// </summary>
        public static int GetLinkedPcCounts(AccountPcData[] allPcDataOfAccount)
        {
            if (allPcDataOfAccount != null)
            {
                int linkPcCounts = 0;
                foreach (var pcDevice in allPcDataOfAccount)
                {
                    if (pcDevice.LinkStatus == "True")
                        linkPcCounts++;
                }
                return linkPcCounts;
            }
            return 0;
        }
        //Update IPs
        public static void UpdateThisPcIpsForLatestAccount()
        {
            // Brings this host's record in the latest local account up to date and re-uploads it
            // when something changed. Under _lock it reads the first account from the local list,
            // fetches its records and waits for host data. It then updates the matching record,
            // adds one when none matches, or creates the only record when the account has none.
            // Finally it applies the link decision and sends the record through
            // UpdateSpecificPcOfAccount.
            try
            {
                lock (_lock)
                {
                    //Get All PC Data of Account
                    AccountPcData[] allPcDataOfAccount = null;

                    AccountPcData uploadPcDataOfAccount = new AccountPcData();

                    //Load Account From XML
                    List<LoginAccountXmlStructure> accountList = new List<LoginAccountXmlStructure>();
                    accountList.Clear();
                    XMLProcessHelper.LoadXMLRecord<LoginAccountXmlStructure>(ref accountList, AccountsPath, AccountsPathDamaged);

                    //If no account in local list
                    if (accountList.Count <= 0)
                        return;
                    // An empty account name counts as no account.
                    if (accountList[0].Account == "")
                        return;

                    bool ifRecordGetOrAllocate = false;

                    // Fetched before waiting for host data; the Protect1 step below retries once
                    // if this came back null.
                    allPcDataOfAccount = GetAccountAllPcData(accountList[0].Account);

                    //Wait for host name and host ips initial
                    WaitForHostDataReady();
                    if (HostName == null || LocalHostIps == null)
                        return;

                    //Protect1
                    if (allPcDataOfAccount == null)
                        allPcDataOfAccount = GetAccountAllPcData(accountList[0].Account);

                    //Determine to update which device
                    if (allPcDataOfAccount != null && allPcDataOfAccount.Length > 0)
                    {
                        // Records are matched by host name only and the first match is used. The
                        // first three cases edit the matched record in place, set
                        // ifRecordGetOrAllocate and fall through to SetPcData; the last returns
                        // with no upload.
                        for (int devicesCounter = 0; devicesCounter < allPcDataOfAccount.Length; devicesCounter++)
                        {
                            //If find this host, update ips
                            if (allPcDataOfAccount[devicesCounter].HostName == HostName)
                            {
                                //If login a new account, keep link status, and set ips to default, cancel update
                                if (IfAnyAccountLogin == false || _ifNewAccountLoginAtThisPc == true)
                                {
                                    // Consuming the new-login flag here means a later run under
                                    // the same login takes the address-compare branch instead.
                                    _ifNewAccountLoginAtThisPc = false;
                                    allPcDataOfAccount[devicesCounter].Ips = "7.7.7.7";
                                    allPcDataOfAccount[devicesCounter].MacAddress = MacAddress;
                                    allPcDataOfAccount[devicesCounter].SubnetMask = SubnetMask;
                                    allPcDataOfAccount[devicesCounter].LinkStatus = allPcDataOfAccount[devicesCounter].LinkStatus;
                                    ifRecordGetOrAllocate = true;
                                }
                                //Say this host is the same, but ips has been changed, update the ips
                                else if (allPcDataOfAccount[devicesCounter].Ips != LocalHostIps
                                    || allPcDataOfAccount[devicesCounter].MacAddress != MacAddress
                                    || allPcDataOfAccount[devicesCounter].SubnetMask != SubnetMask)
                                {
                                    // Any difference in ips, MAC or mask triggers an upload, and
                                    // the link status is rewritten from the current
                                    // IfThisPcLinked.
                                    allPcDataOfAccount[devicesCounter].Ips = LocalHostIps;
                                    allPcDataOfAccount[devicesCounter].MacAddress = MacAddress;
                                    allPcDataOfAccount[devicesCounter].SubnetMask = SubnetMask;
                                    allPcDataOfAccount[devicesCounter].LinkStatus = IfThisPcLinked == true ? "True" : "False";
                                    ifRecordGetOrAllocate = true;
                                }
                                //If user want to link this pc
                                else if (IfSetThisPcLink == true)
                                {
                                    // Cleared so the request fires only once.
                                    IfSetThisPcLink = false;
                                    allPcDataOfAccount[devicesCounter].Ips = LocalHostIps;
                                    allPcDataOfAccount[devicesCounter].MacAddress = MacAddress;
                                    allPcDataOfAccount[devicesCounter].SubnetMask = SubnetMask;
                                    allPcDataOfAccount[devicesCounter].LinkStatus = IfThisPcLinked == true ? "True" : "False";
                                    ifRecordGetOrAllocate = true;
                                }
                                //Same host name, ips is the same, ignore it
                                else
                                {
                                    // Returning here also skips the link recount, so
                                    // IfThisPcLinked keeps its value.
                                    return;
                                }

                                //Set Pc Data
                                SetPcData(allPcDataOfAccount[devicesCounter], ref uploadPcDataOfAccount);
                                break;
                            }
                        }

                        //If no host than add it (Not find the same pc host name)
                        if (!ifRecordGetOrAllocate)
                        {
                            //Add new PC record
                            AddThisNewPcData(ref allPcDataOfAccount);
                            SetPcData(
                                new AccountPcData()
                                {
                                    Email = accountList[0].Account,
                                    HostName = HostName,
                                    Ips = IfAnyAccountLogin == true ? LocalHostIps : "7.7.7.7",
                                    MacAddress = MacAddress,
                                    SubnetMask = SubnetMask,
                                    LinkStatus = IfAnyAccountLogin == true ? NeedConfirm : /*New PC For Old Account*/(accountList[0].IfThisPcLinked == true ? "True" : "False"),
                                    HostNickname = HostNickname
                                }

                                , ref uploadPcDataOfAccount);
                            _ifNewAccountLoginAtThisPc = false;
                            ifRecordGetOrAllocate = true;
                        }
                    }
                    else
                    {
                        // No list or no records for the account: this host becomes its only
                        // record, marked linked.
                        allPcDataOfAccount = new AccountPcData[1];
                        allPcDataOfAccount[0] = new AccountPcData();
                        allPcDataOfAccount[0].Email = accountList[0].Account;
                        allPcDataOfAccount[0].HostName = HostName;

                        allPcDataOfAccount[0].Ips = LocalHostIps;
                        allPcDataOfAccount[0].MacAddress = MacAddress;
                        allPcDataOfAccount[0].SubnetMask = SubnetMask;
                        allPcDataOfAccount[0].LinkStatus = "True";
                        if (!IfAnyAccountLogin)
                            allPcDataOfAccount[0].Ips = "7.7.7.7";

                        ifRecordGetOrAllocate = true;
                        SetPcData(allPcDataOfAccount[0], ref uploadPcDataOfAccount);
                        _ifNewAccountLoginAtThisPc = false;
                    }

                    //Only if ips changed
                    if (ifRecordGetOrAllocate)
                    {
                        // The count covers the whole array, including this host's edited or
                        // appended record. Worked cases: an upload of "True" with 4 linked records
                        // stays "True", with 5 it becomes "False"; an upload of "False" with 3
                        // linked becomes "True", with 4 it stays "False"; NeedConfirm or any other
                        // value ends as "False". IfThisPcLinked follows the result.
                        var linkPcCounts = GetLinkedPcCounts(allPcDataOfAccount);
                        //Decide if this pc link status is normal link
                        if (linkPcCounts <= 4 && uploadPcDataOfAccount.LinkStatus == "True")
                        {
                            IfThisPcLinked = true;
                            uploadPcDataOfAccount.LinkStatus = "True";
                        }
                        else if (linkPcCounts <= 3 && uploadPcDataOfAccount.LinkStatus == "False")
                        {
                            IfThisPcLinked = true;
                            uploadPcDataOfAccount.LinkStatus = "True";
                        }
                        else
                        {
                            IfThisPcLinked = false;
                            uploadPcDataOfAccount.LinkStatus = "False";
                        }

                        //Upload data
                        UpdateSpecificPcOfAccount(accountList[0].Account, HostName, uploadPcDataOfAccount);
                        // Asks for the records again, which reloads PcDataOfAccount when it is
                        // null or a change is reported.
                        allPcDataOfAccount = GetAccountAllPcData(accountList[0].Account);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
        }
        /// <summary>
        /// Reports whether this host's cloud record is linked and stores the reason in
        /// LinkStatusContent. Only a LinkStatus of exactly "True" returns true. "False" returns
        /// false with HasData, and any other status returns false with NeedConfirm. No matching
        /// host gives NewAccount, a null HostName gives NoLocalHostName, no records gives NoAnyData
        /// and an exception gives ErrorOccur.
        /// </summary>
        private static bool CheckLinkStatusInCloud(string mailAddress)
        {
            try
            {
                AccountPcData[] allPcDataOfAccount = null;
                allPcDataOfAccount = GetAccountAllPcData(mailAddress);

                //Protect1
                if (allPcDataOfAccount == null)
                    allPcDataOfAccount = GetAccountAllPcData(mailAddress);

                //Determine to update which device
                if (allPcDataOfAccount != null)
                {
                    if (HostName != null)
                    {
                        for (int i = 0; i < allPcDataOfAccount.Length; i++)
                        {
                            //Find this host
                            if (allPcDataOfAccount[i].HostName == HostName)
                            {
                                LinkStatusContent = HasData;
                                if (allPcDataOfAccount[i].LinkStatus == "True")
                                    return true;
                                if (allPcDataOfAccount[i].LinkStatus == "False")
                                    return false;
                                //Link==null
                                LinkStatusContent = NeedConfirm;
                                return false;
                            }
                        }
                        LinkStatusContent = NewAccount;
                        return false;
                    }
                    LinkStatusContent = NoLocalHostName;
                    return false;
                }
                LinkStatusContent = NoAnyData;
                return false;
            }
            catch(Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
                LinkStatusContent = ErrorOccur;
                return false;
            }
        }
        /// <summary>
        /// Returns "True" on success, the server's message on refusal, or null when nothing came
        /// back. The whole sequence holds _lock, so the background update started at the end cannot
        /// run its body until this method has left the lock.
        /// </summary>
        public static string AuthenticateExternalAccount(Message message, string mailAddress, string socialID, string userName,string accountType)
        {
            //Is successful?
            lock (_lock)
            {
                try
                {
                    int timeout = 0;
                    message.Status = null;
                    AuthenticateExternalUser(message, mailAddress, socialID, userName, accountType);
                    // AuthenticateExternalUser has already finished, so this loop only waits when
                    // it left Status null; it then sleeps ten times 500 ms, about five seconds,
                    // and gives up.
                    while (message.Status == null)
                    {
                        if (timeout == 10)
                        {
                            break;
                        }

                        timeout++;
                        Thread.Sleep(500);
                    }
                    if (message.Status == "True")
                    {
                        SaveAccountIfNotExist(mailAddress);
                        IfAnyAccountLogin = true;
                        IfThisPcLinked = CheckLinkStatusInCloud(mailAddress);
                        Task.Run(() =>
                        {
                            UpdateThisPcIpsForLatestAccount();
                        });
                    }

                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }

            }
            return message.Status;
        }
        /// <summary>
        /// Same flow as AuthenticateExternalAccount for a mail and password login. The password is
        /// URL-encoded here, so for example &amp; becomes %26 and a space becomes + in the request
        /// URL.
        /// </summary>
        public static string AuthenticateAccount(Message message, string mailAddress, string password)
        {
            //Is successful?
            lock (_lock)
            {
                try
                {
                    int timeout = 0;
                    message.Status = null;
                    password = HttpUtility.UrlEncode(password);
                    AuthenticateUser(message, mailAddress, password);
                    while (message.Status == null)
                    {
                        if (timeout == 10)
                        {
                            break;
                        }

                        timeout++;
                        Thread.Sleep(500);
                    }
                    if (message.Status == "True")
                    {
                        SaveAccountIfNotExist(mailAddress);
                        IfAnyAccountLogin = true;
                        IfThisPcLinked = CheckLinkStatusInCloud(mailAddress);
                        Task.Run(() =>
                        {
                            UpdateThisPcIpsForLatestAccount();
                        });
                    }

                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }

            }
            return message.Status;
        }
        /// <summary>
        /// Starts RegisterUser and polls its Status for about five seconds. It returns the server's
        /// message, or null if no reply came in time or the call failed. It neither logs in nor
        /// saves the account.
        /// </summary>
        public static string RegisterAccount(Message message, string mailAddress, string password)
        {
            //Is successful?
            lock (_lock)
            {
                try
                {
                    int timeout = 0;
                    message.Status = null;
                    RegisterUser(message, mailAddress, password);
                    while (message.Status == null)
                    {
                        if (timeout == 10)
                        {
                            break;
                        }

                        timeout++;
                        Thread.Sleep(500);
                    }

                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }

            }
            return message.Status;
        }
        /// <summary>
        /// Blocking wrapper around RegisterPcDataOfAccount with the same five-second poll;
        /// UpdateSpecificPcOfAccount compares the returned message with "OK".
        /// </summary>
        public static string RegisterAccountThisPcData(Message message, string mailAddress, string ips, string hostName,
            string macaddr, string subnetMask, string linkStatus, string hostNickname)
        {
            //Is successful?
            lock (_lock)
            {
                try
                {
                    int timeout = 0;
                    message.Status = null;

                    RegisterPcDataOfAccount(message, mailAddress, ips, hostName, macaddr, subnetMask, linkStatus, hostNickname);
                    while (message.Status == null)
                    {
                        if (timeout == 10)
                        {
                            break;
                        }

                        timeout++;
                        Thread.Sleep(500);
                    }

                }
                catch (Exception ex)
                {
                    ErrorXMLProcess.ExceptionProcess(ex);
                }

            }
            return message.Status;
        }
        /// <summary>
        /// Returns the cached records unless the cache is null or
        /// AzureCloud.IsComputersRecordChange reports a change for mailAddress. In that case it
        /// reloads under _lock and waits about five seconds. A reload that fails or times out
        /// returns null, which is why callers fetch a second time under Protect1.
        /// </summary>
        public static AccountPcData[] GetAccountAllPcData(string mailAddress)
        {

            //Is successful?
            try
            {
                if (PcDataOfAccount == null || AzureCloud.IsComputersRecordChange(mailAddress))
                {
                    lock (_lock)
                    {
                        int timeout = 0;

                        // Cleared so the poll below waits for the new list rather than returning
                        // the old one.
                        PcDataOfAccount = null;
                        //Data are stored in PcDataOfAccount
                        GetAllPcDataOfAccount(mailAddress);
                        while (PcDataOfAccount == null)
                        {
                            if (timeout == 10)
                            {
                                break;
                            }

                            timeout++;
                            Thread.Sleep(500);
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
            }
            return PcDataOfAccount;
        }
        public static AccountPcData FirstInitialAccountPC(string currentAccount)
        {
            //Is successful?
            AccountPcData uploadPcDataOfAccount = new AccountPcData();

            try
            {
                AccountPcData[] allPcDataOfAccount = null;
                allPcDataOfAccount = new AccountPcData[1];
                allPcDataOfAccount[0] = new AccountPcData();
                allPcDataOfAccount[0].Email = currentAccount;
                allPcDataOfAccount[0].HostName = HostName;
                allPcDataOfAccount[0].Ips = LocalHostIps;

                allPcDataOfAccount[0].MacAddress = MacAddress;
                allPcDataOfAccount[0].SubnetMask = SubnetMask;
                allPcDataOfAccount[0].LinkStatus = "True";
                if (!IfAnyAccountLogin)
                    allPcDataOfAccount[0].Ips = "7.7.7.7";

                SetPcData(allPcDataOfAccount[0], ref uploadPcDataOfAccount);
                IfThisPcLinked = true;
                uploadPcDataOfAccount.LinkStatus = "True";

                //Upload data
                UpdateSpecificPcOfAccount(currentAccount, HostName, uploadPcDataOfAccount);
                return uploadPcDataOfAccount;
            }
            catch (Exception ex)
            {
                ErrorXMLProcess.ExceptionProcess(ex);
                return uploadPcDataOfAccount;
            }
        }
        public static void UpdateSpecificPcDataOfAccount(AccountPcData[] updateAccountPcData, string email)
        {
        }
    }
}
