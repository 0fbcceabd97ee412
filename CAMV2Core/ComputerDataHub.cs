/*
 * Exposes a SignalR hub through which a front end reads hardware readings, history graphs and
 * notification records, and writes notification, Grid, Kraken and HuePlus settings. Written
 * settings are saved to XML files and pushed to the hardware controllers held on EntryPoint.
 * Non-loopback callers must present the user and token stored by AuthenticateAccount or
 * AuthenticateExternalAccount, while loopback callers skip that check. A client that calls
 * StartReport is registered by connection id, and a single background task started from
 * OnConnected sends each registered connection the current computer snapshot and all settings
 * lists once a second. History getters merge freshly computed period points into lists loaded from
 * disk, keep them newest first, save them without the period still in progress, and fill gaps
 * through the graph process.
 */
using CAMV2.Core.XMLRecord;
using static CAMV2.Data.HardwareStructure;
using CAMV2.Hardware.Detect;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace CAMV2.Core
{
    /// <summary>
    /// Clients connect to this hub under the name ComputerHub rather than the class name. SignalR
    /// creates a new instance for each call, so everything that must last between calls is kept in
    /// static fields here and on EntryPoint.
    /// </summary>
    [Microsoft.AspNet.SignalR.Hubs.HubName("ComputerHub")]
    public class ComputerDataHub : Hub
    {
        /// <summary>
        /// The one reporting task for the whole process. ReportData creates and starts it only
        /// while this is null, and TaskRun never returns, so after a successful start it is never
        /// replaced.
        /// </summary>
        static Task _task = null;
        /// <summary>
        /// Guards the null check and assignment of _task, so two connections arriving together
        /// cannot start two reporting loops.
        /// </summary>
        static object _lock = new object();
        private static MyComputer _previousData = null;
        /// <summary>
        /// Connection ids that receive the once-a-second pushes in TaskRun. StartReport and
        /// OnReconnected add entries; failed validation and disconnects remove them. Every access
        /// locks the dictionary itself, because TaskRun enumerates it on a background thread and a
        /// concurrent add or remove during that enumeration would throw.
        /// </summary>
        private static Dictionary<string, string> _validConnetion = new Dictionary<string, string>();
        /// <summary>
        /// Account name set by a successful AuthenticateAccount or AuthenticateExternalAccount.
        /// While it is null or empty, ValidateConnection rejects every non-loopback caller. Only
        /// SetLoginStatus(false) called from a loopback caller clears it.
        /// </summary>
        private static string _currentUser;
        public static string CurrentUser
        {
            get { return _currentUser; }
        }
        /// <summary>
        /// Holds the token returned by the login service, not the typed password. Remote clients
        /// must send this exact value as their password, and GetAuthenticateToken returns it to
        /// callers.
        /// </summary>
        private static string _password;

        /// <summary>
        /// Returns the remote address from the OWIN environment, or an empty string when the key is
        /// missing or reading it fails. Callers compare the result with the IPv6 loopback "::1", so
        /// an unknown address is treated as remote and goes through validation.
        /// </summary>
        private string GetClientIpAddress()
        {
            string myIP = "";
            object remoteIpAddress;
            try
            {
                // TryGetValue leaves remoteIpAddress null when the key is absent, and the null
                // check below then turns that into an empty result.
                Context.Request.Environment.TryGetValue("server.RemoteIpAddress", out remoteIpAddress);
            }
            catch (NullReferenceException)
            {
                //---Hints: here sometimes throws the exception: [NullReferenceException] Object reference not set to an instance of an object.
                //     at Microsoft.AspNet.SignalR.Owin.OwinRequest.get_RemoteIpAddress()
                remoteIpAddress = null;
            }
            if (null != remoteIpAddress)
            {
                myIP = (string)remoteIpAddress;
            }
            else
            {
                myIP = "";
            }
            return myIP;
        }
        /// <summary>
        /// Body of the background reporting loop. It runs forever, sleeps one second between
        /// rounds, and in each round sends the shared computer snapshot and six settings lists to
        /// each registered connection.
        /// </summary>
        private void TaskRun()
        {
            while (true)
            {
                Thread.Sleep(1000);//-- report per 1 second --//
                // Rounds are skipped entirely until hardware detection has filled the CPU list on
                // the shared snapshot.
                if (EntryPoint._computer._aComputer.CPUs == null)
                    continue;
                // One try covers the whole round. An exception for one connection is logged and
                // skips the remaining connections for that round only; the next round starts over
                // after the sleep.
                try
                {
                    // The lock covers the foreach below and is held while every send of the round
                    // is issued, so StartReport, OnReconnected and OnDisconnected wait until the
                    // round finishes.
                    lock (_validConnetion)
                    foreach (var key in _validConnetion.Keys)
                    {
                        // These dynamic client calls name methods that the front end must handle.
                        // SignalR dispatches them by name at run time and the server is not told
                        // whether a handler exists, so renaming one on either side breaks it
                        // without an error here.
                        Clients.Client(key).Report(EntryPoint._computer._aComputer);

                        Clients.Client(key).BoardcastBasicNotificationSettings(EntryPoint.BasicNotificaionSettings);
                        Clients.Client(key).BoardcastGridNotificationSettings(EntryPoint.GridNotifySettingList);
                        Clients.Client(key).BoardcastKrakenNotificationSettings(EntryPoint.KrakenNotifySettingList);
                        Clients.Client(key).BoardcastKrakenSettings(EntryPoint.KrakenSettingsList);
                        Clients.Client(key).BoardcastGridSettings(EntryPoint.GridSettingsList);
                        Clients.Client(key).BoardcastPrismSettings(EntryPoint.HuePlusSettingsList);
                    }
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                }
            }
        }
        /// <summary>
        /// Starts the reporting task on first use; later calls find _task set and return without
        /// effect. A failure to create or start the task is logged rather than thrown, so the
        /// connection still proceeds.
        /// </summary>
        private void ReportData()
        {
            lock (_lock)
            {
                if (_task == null)
                {
                    try
                    {
                        _task = new Task(() => TaskRun());
                        _task.Start();
                    }
                    catch (Exception error)
                    {
                        ErrorXMLProcess.ExceptionProcess(error);
                    }
                }
            }
        }

        /// <summary>
        /// Throws for any non-loopback caller whose user and password do not match the values
        /// stored at login; returning normally means the caller is accepted. Every failure,
        /// including a missing header or a logging error, ends up as the same generic exception.
        /// </summary>
        void ValidateConnection()
        {
            if (!string.IsNullOrEmpty(_currentUser))
            {
                try
                {
                    // Credentials come from the request headers first. Only when the user header
                    // is missing are both values taken from the query string, so a header user is
                    // never combined with a query-string password.
                    var user = Context.Headers["user"];
                    var password = Context.Headers["password"];
                    if (user == null)
                    {
                        user = Context.QueryString["user"];
                        password = Context.QueryString["password"];
                    }
                    // The attempt is written to the server start report before comparison,
                    // including the user name the client supplied.
                    RecordFlow.SaveServerStartReport($"clientUser:{user}" +
                        $" -- currentUser:{_currentUser}");
                    // A missing or empty password is rejected before any comparison. Otherwise
                    // both the user and the password must equal the stored name and token exactly.
                    if (user != _currentUser || string.IsNullOrEmpty(password) || password != _password)
                        throw new Exception("invalid connection.");
                }
                catch (Exception)
                {
                    // Throwing a fresh exception hides which check failed, so callers and logs
                    // above see only this message.
                    throw new Exception("invalid connection.");
                }
            }
            else
                throw new Exception("invalid connection.");
        }
        /// <summary>
        /// Loopback callers are accepted without credentials; any other caller must pass
        /// ValidateConnection, or the connection attempt fails with an exception. Accepted
        /// connections are not added to the push list here, so the client must call StartReport
        /// before it receives reports.
        /// </summary>
        public override Task OnConnected()
        {
            RecordFlow.SaveServerStartReport($"OnConnected");
            try
            {
                if (GetClientIpAddress() != "::1")
                {
                    RecordFlow.SaveServerStartReport($"ValidateConnection:{GetClientIpAddress()}");
                    ValidateConnection();
                }
            }
            catch (Exception error)
            {
                // Removes any stale entry for this id before rejecting. Remove on an absent key
                // simply returns false.
                lock (_validConnetion)
                    _validConnetion.Remove(Context.ConnectionId);
                ErrorXMLProcess.ExceptionProcess(error);
                throw new Exception("invalid connection");
            }
            // The 100 ms pause before ReportData and the 2.5 s pause after it block this connect
            // call, so every accepted connection takes at least 2.6 seconds to finish connecting.
            Thread.Sleep(100);
            ReportData();
            Thread.Sleep(2500);
            return base.OnConnected();
        }

        /// <summary>
        /// Drops the connection from the push list so TaskRun stops sending to it. When Context is
        /// null, nothing is removed and the base handler still runs.
        /// </summary>
        public override Task OnDisconnected(bool stopCalled)
        {
            lock (_validConnetion)
            {
                if (Context != null)
                    if (_validConnetion.ContainsKey(Context.ConnectionId))
                        _validConnetion.Remove(Context.ConnectionId);
            }
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// A reconnecting client is validated again and put back on the push list, since it may
        /// have been removed on disconnect. A failed validation throws before the add, so the
        /// reconnect fails.
        /// </summary>
        public override Task OnReconnected()
        {
            if (GetClientIpAddress() != "::1")
                ValidateConnection();
            lock (_validConnetion)
            {
                if (Context != null)
                    if (!_validConnetion.ContainsKey(Context.ConnectionId))
                        _validConnetion.Add(Context.ConnectionId, Guid.NewGuid().ToString());
            }

            return base.OnReconnected();
        }
        /// <summary>
        /// Registers the calling connection for pushes after the same loopback-or-credentials check
        /// as OnConnected. Unlike OnConnected, a failed check is logged and the id removed, but no
        /// exception reaches the client, so the call returns normally while no reports arrive.
        /// </summary>
        public void StartReport()
        {
            if (Context != null)
            {
                try
                {
                    RecordFlow.SaveServerStartReport($"Start Report");
                    if (GetClientIpAddress() != "::1")
                        ValidateConnection();
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                    lock (_validConnetion)
                    {
                        _validConnetion.Remove(Context.ConnectionId);
                    }
                    return;
                }
                lock (_validConnetion)
                {
                    // The ContainsKey check makes repeated calls harmless. The stored value is a
                    // fresh random GUID string.
                    if (!_validConnetion.ContainsKey(Context.ConnectionId))
                        _validConnetion.Add(Context.ConnectionId, Guid.NewGuid().ToString());
                }
            }
            else
            {
                RecordFlow.SaveServerStartReport($"No Start Report");
            }
        }

        /// <summary>
        /// Resets the product-count change marker both in the notification record and on the shared
        /// computer snapshot, so the next TaskRun push carries zero.
        /// </summary>
        public void InitProductCounts()
        {
            try
            {
                NotificationXMLRecord.ProductCountsChanged = 0;
                EntryPoint._computer._aComputer.ProductCountsChanged = 0;
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Clears the hot-plug flag on the shared snapshot. There is no try block, so any exception
        /// here reaches the caller.
        /// </summary>
        public void InitIsProductHotPlug() => EntryPoint._computer._aComputer.IsProductHotPlug = false;
        /// <summary>
        /// Applies notification settings sent by the client. The object becomes the shared settings
        /// and is uploaded. It is then either saved and turned into alert limits or, when
        /// ClearAllNotification is set, used to wipe the notification history. Errors are logged,
        /// not returned.
        /// </summary>
        public void SetNotificationSettings(NotificationSettingXMLStructure settings)
        {
            try
            {
                EntryPoint.BasicNotificaionSettings = settings;
                // The upload happens before either branch, so it runs even when Language is null
                // and nothing is saved locally.
                AzureCloud.UploadComponentSettings(EntryPoint.BasicNotificaionSettings, LoginAccountAPI.HostName, "BasicNotification", EntryPoint.BasicNotificaionSettings.UpdateDate);

                // Normal save path: a settings object without Language is neither saved nor
                // applied to the alert limits.
                if(!settings.ClearAllNotification)
                {
                    if (settings.Language != null)
                    {
                        // The file is written before the limits are applied, so the stored and
                        // active settings come from the same object.
                        XMLProcessHelper.SaveXMLRecord(settings, EntryPoint._notificationSettingPath);
                        EntryPoint._notificationProcess.SetAlertLimits(settings);
                    }
                }
                else
                {
                    // In test mode the requested clear flag is recorded in the notification
                    // record.
                    if (NotificationXMLRecord.IfTestNotifications)
                        NotificationXMLRecord.TestClearNotificationResult = settings.ClearAllNotification;
                    // The flag is reset before saving, so the settings file always stores
                    // ClearAllNotification as false.
                    settings.ClearAllNotification = false;
                    XMLProcessHelper.SaveXMLRecord(settings, EntryPoint._notificationSettingPath);

                    var clearNotification = new List<DataXMLRecord.NotificationXMLStructure>();
                    // Existing records are loaded only if the file exists. The list is then
                    // emptied and written back, which leaves NotificationRecords.xml with no
                    // records, and the same empty list is handed by ref to the notification
                    // process.
                    if(System.IO.File.Exists("NotificationRecords.xml"))
                        XMLProcessHelper.LoadXMLRecord<DataXMLRecord.NotificationXMLStructure>(ref clearNotification, "NotificationRecords.xml", "NotificationRecords_damaged.xml");
                    clearNotification.Clear();
                    XMLProcessHelper.SaveXMLRecord<DataXMLRecord.NotificationXMLStructure>(clearNotification, "NotificationRecords.xml");

                    EntryPoint._notificationProcess.AddRecordOfClearAllNotifications(ref clearNotification);
                }
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }

        /// <summary>
        /// Writes the client's list over NotificationRecords.xml, then passes the same list by ref
        /// to the notification process. There is no try block, so a save failure reaches the
        /// caller.
        /// </summary>
        public void SaveNotificationRecords(List<DataXMLRecord.NotificationXMLStructure> _saveNotification)
        {
            XMLProcessHelper.SaveXMLRecord<DataXMLRecord.NotificationXMLStructure>(_saveNotification, "NotificationRecords.xml");
            EntryPoint._notificationProcess.AddRecordOfClearAllNotifications(ref _saveNotification);
        }
        /// <summary>
        /// Static, so it can be called without a hub instance. Before loading, it always replaces
        /// EntryPoint.BasicNotificaionSettings with a new object, so earlier in-memory changes are
        /// discarded.
        /// </summary>
        public static NotificationSettingXMLStructure InternalGetNotificationSettings()
        {
            try
            {
                EntryPoint.BasicNotificaionSettings = new NotificationSettingXMLStructure();
                XMLProcessHelper.LoadXMLRecord(ref EntryPoint.BasicNotificaionSettings,
                    EntryPoint._notificationSettingPath, EntryPoint._notificationSettingPathDamaged);

                // A LastCleaningTime in year 1 is the DateTime default, meaning the loaded record
                // never set it. That case, or a missing file, applies the full set of defaults
                // below, overwriting whatever was loaded.
                if (EntryPoint.BasicNotificaionSettings.LastCleaningTime.Year == 1 || !System.IO.File.Exists(EntryPoint._notificationSettingPath))
                {
                    EntryPoint.BasicNotificaionSettings.Language = "ENGLISH";
                    EntryPoint.BasicNotificaionSettings.IsNotifyDisable = false;
                    EntryPoint.BasicNotificaionSettings.AppLoadNotification = false;
                    EntryPoint.BasicNotificaionSettings.CleaningNotification = false;
                    EntryPoint.BasicNotificaionSettings.CpuFanNotification = true;
                    EntryPoint.BasicNotificaionSettings.CpuLoadNotification = false;
                    EntryPoint.BasicNotificaionSettings.CpuTemperatureNotification = true;
                    EntryPoint.BasicNotificaionSettings.GpuFanNotification = false;
                    EntryPoint.BasicNotificaionSettings.GpuLoadNotification = false;
                    EntryPoint.BasicNotificaionSettings.GpuTemperatureNotification = true;
                    EntryPoint.BasicNotificaionSettings.HddLoadNotification = true;
                    EntryPoint.BasicNotificaionSettings.HddTemperatureNotification = false;
                    EntryPoint.BasicNotificaionSettings.MainBoardTempNotification = false;
                    EntryPoint.BasicNotificaionSettings.MainBoardVBatNotification = false;
                    EntryPoint.BasicNotificaionSettings.RamLoadNotification = false;
                    EntryPoint.BasicNotificaionSettings.StartMinimized = false;
                    EntryPoint.BasicNotificaionSettings.AutoStart = true;
                    EntryPoint.BasicNotificaionSettings.InternetStatus = false;
                    EntryPoint.BasicNotificaionSettings.HidePublicIP = false;
                    EntryPoint.BasicNotificaionSettings.StopPopup = false;
                    EntryPoint.BasicNotificaionSettings.SpecModifications = false;
                    EntryPoint.BasicNotificaionSettings.AppLoadUpperLimit = 90;
                    EntryPoint.BasicNotificaionSettings.CleaningDuration = 3;
                    EntryPoint.BasicNotificaionSettings.CpuFanLowerLimit = 0;
                    EntryPoint.BasicNotificaionSettings.CpuLoadUpperLimit = 90;
                    EntryPoint.BasicNotificaionSettings.CpuTemperatureUpperLimit = 85;
                    EntryPoint.BasicNotificaionSettings.GpuFanLowerLimit = 0;
                    EntryPoint.BasicNotificaionSettings.GpuLoadUpperLimit = 95;
                    EntryPoint.BasicNotificaionSettings.GpuTemperatureUpperLimit = 95;
                    EntryPoint.BasicNotificaionSettings.HddLoadUpperLimit = 90;
                    EntryPoint.BasicNotificaionSettings.HddTemperatureUpperLimit = 60;
                    EntryPoint.BasicNotificaionSettings.MainBoardTemperatureUpperLimit = 85;
                    EntryPoint.BasicNotificaionSettings.MainBoardVBatLowerLimit = 2.9;
                    EntryPoint.BasicNotificaionSettings.RamLoadUpperLimit = 90;
                    // Sets LastCleaningTime to today at midnight, so once saved, the year-1 test
                    // above is false on later loads.
                    EntryPoint.BasicNotificaionSettings.LastCleaningTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                }
                return EntryPoint.BasicNotificaionSettings;
            }
            catch (Exception error)
            {
                // On failure the shared settings become a bare new object without the defaults
                // above, and that object is returned.
                ErrorXMLProcess.ExceptionProcess(error);
                EntryPoint.BasicNotificaionSettings = new NotificationSettingXMLStructure();
                return EntryPoint.BasicNotificaionSettings;
            }
        }
        public NotificationSettingXMLStructure GetNotificationSettings()
        {
            return InternalGetNotificationSettings();
        }

        /// <summary>
        /// Takes one entry per Grid fan hub, then stores, uploads, saves and applies them. The
        /// upload reads UpdateDate from the first entry, so an empty list throws there and is
        /// logged, with nothing saved or applied.
        /// </summary>
        public void SetGridNotificationSettings(List<GridNotifySettingXMLStructure> gridSettings)
        {
            try
            {
                EntryPoint.GridNotifySettingList = gridSettings;
                AzureCloud.UploadComponentSettings(EntryPoint.GridNotifySettingList, LoginAccountAPI.HostName, "GridNotification", EntryPoint.GridNotifySettingList[0].UpdateDate);
                XMLProcessHelper.SaveXMLRecord<List<GridNotifySettingXMLStructure>>(gridSettings, EntryPoint._gridNotificationSettingPath);
                if (EntryPoint._computer._aComputer.GridFanHub != null)
                {
                    // The loop is bounded by the detected hub count, not by the list length. A
                    // shorter list throws once index passes its end, after the earlier hubs have
                    // already been applied and the file saved.
                    for (int index = 0; index < EntryPoint._computer._aComputer.GridFanHub.Length; index++)
                        EntryPoint._controlGrid.SetGridNotifySetting(gridSettings[index], index);
                }
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Loads the Grid notification list and pads it with default entries until there is one per
        /// detected hub, which keeps the indexing below in range; for example, 1 saved entry and 3
        /// hubs adds 2 defaults. The padded entries live only in memory, because nothing here saves
        /// the list.
        /// </summary>
        public static void GetGridNotificationSettings()
        {
            XMLProcessHelper.LoadXMLRecord<List<GridNotifySettingXMLStructure>>(ref EntryPoint.GridNotifySettingList, EntryPoint._gridNotificationSettingPath, EntryPoint._gridNotificationSettingPathDamaged);
            if (EntryPoint._computer._aComputer.GridFanHub != null)
            {
                while (EntryPoint.GridNotifySettingList.Count < EntryPoint._computer._aComputer.GridFanHub.Length)
                    EntryPoint.GridNotifySettingList.Add(new GridNotifySettingXMLStructure()
                    {
                        Fan2Notify = false,
                        Fan1Notify = false,
                        Fan3Notify = false,
                        Fan4Notify = false,
                        Fan5Notify = false,
                        Fan6Notify = false,
                        RpmLowerLimit1 = 0,
                        RpmLowerLimit2 = 0,
                        RpmLowerLimit3 = 0,
                        RpmLowerLimit4 = 0,
                        RpmLowerLimit5 = 0,
                        RpmLowerLimit6 = 0,
                        NameAndPort = "Grid",
                        VoltageLowerLimit = 5.5,
                        VoltageNotify = false,
                        WattNotify = false,
                        VoltageUpperLimit = 12.5,
                        WattUpperLimit = 30
                    });
                for (int index = 0; index < EntryPoint._computer._aComputer.GridFanHub.Length; index++)
                    {
                        // Each hub is applied in its own try, so one failing hub does not stop the
                        // rest.
                        try
                        {
                            EntryPoint._controlGrid.SetGridNotifySetting(EntryPoint.GridNotifySettingList[index], index);
                        }
                        catch (Exception error)
                        {
                            ErrorXMLProcess.ExceptionProcess(error);
                        }
                    }
            }
        }
        /// <summary>
        /// Under the shared lock, replaces the Grid settings with a copy of the client's list and
        /// saves it. Null or empty lists are ignored and the previous settings stay in place. The
        /// next TaskRun round pushes the new list to clients.
        /// </summary>
        public void UpdateServerGridSetting(List<GridXMLOverview> gridSettingList)
        {
            lock (EntryPoint.LockForGridSetting)
            {
                if (gridSettingList != null)
                    if (gridSettingList.Count > 0)
                    {
                        // A new list is built from the argument, so later adds or removes on the
                        // caller's list do not change the stored settings.
                        EntryPoint.GridSettingsList = new List<GridXMLOverview>(gridSettingList);
                        XMLProcessHelper.SaveXMLRecord<GridXMLOverview>(EntryPoint.GridSettingsList, "GridSettingsV2.xml");
                    }
            }
        }
        /// <summary>
        /// Same flow as SetGridNotificationSettings, but without a try block. An empty list, or a
        /// list shorter than the detected cooler count, throws back to the caller; in the short
        /// case the file is already saved and the earlier coolers already set.
        /// </summary>
        public void SetKrakenNotificationSettings(List<KrakenNotifySettingXMLStructure> krakenSettings)
        {
                EntryPoint.KrakenNotifySettingList = krakenSettings;
                AzureCloud.UploadComponentSettings(EntryPoint.KrakenNotifySettingList, LoginAccountAPI.HostName, "KrakenNotification", EntryPoint.KrakenNotifySettingList[0].UpdateDate);
                XMLProcessHelper.SaveXMLRecord<List<KrakenNotifySettingXMLStructure>>(krakenSettings, EntryPoint._krakenNotificationSettingPath);
                if (EntryPoint._computer._aComputer.KrakenCooler != null)
                {
                    for (int index = 0; index < EntryPoint._computer._aComputer.KrakenCooler.Length; index++)
                        EntryPoint._controlKraken.SetKrakenNotifySetting(krakenSettings[index], index);
                }
        }
        /// <summary>
        /// Loads the Kraken notification settings and pads them with defaults to one per detected
        /// cooler before applying each. Unlike the Grid version, one failure stops the remaining
        /// coolers, because a single try surrounds the whole loop.
        /// </summary>
        public static void GetKrakenNotificationSettings()
        {
            try
            {
                XMLProcessHelper.LoadXMLRecord<List<KrakenNotifySettingXMLStructure>>(ref EntryPoint.KrakenNotifySettingList, EntryPoint._krakenNotificationSettingPath, EntryPoint._krakenNotificationSettingPathDamaged);
                if (EntryPoint._computer._aComputer.KrakenCooler != null)
                {
                    while (EntryPoint.KrakenNotifySettingList.Count < EntryPoint._computer._aComputer.KrakenCooler.Length)
                        EntryPoint.KrakenNotifySettingList.Add(new KrakenNotifySettingXMLStructure()
                        {
                            FanNotify = false,
                            FanRpmLowerLimit = 400,
                            NameAndPort = "Kraken",
                            PumpNotify = false,
                            PumpRpmLowerLimit = 400,
                            WaterTempNotify = true,
                            WaterTempUpperLimit = 60,
                        });
                    for (int index = 0; index < EntryPoint._computer._aComputer.KrakenCooler.Length; index++)
                        EntryPoint._controlKraken.SetKrakenNotifySetting(EntryPoint.KrakenNotifySettingList[index], index);
                }
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Stores a copy of the HuePlus settings as one list shared by EntryPoint and
        /// HuePlusAudioProcessor and saves it. It then sends the client's list and the component
        /// count to the lighting controller.
        /// </summary>
        public void UpdateServerHuePlusSetting(List<HuePlusXmlStructure> prismSettings, int componentCounts)
        {
            try
            {
                lock (EntryPoint.LockForHuePlusSetting)
                {
                    if (prismSettings != null)
                    {
                        if (prismSettings.Count > 0)
                        {
                            // Both fields receive the same new list object, so the audio processor
                            // and the push loop read identical settings.
                            HuePlusAudioProcessor.HuePlusSettingsList = EntryPoint.HuePlusSettingsList = new List<HuePlusXmlStructure>(prismSettings);
                            XMLProcessHelper.SaveXMLRecord<HuePlusXmlStructure>(EntryPoint.HuePlusSettingsList, "HuePlusSettingsV2.xml");
                        }
                    }
                }
                // If audio detection is running, waits a fixed 200 ms before touching the
                // controller; this does not wait for detection to finish.
                if (HuePlusAudioProcessor.IfDetecting)
                    Thread.Sleep(200);

                // The controller calls sit outside the lock and use prismSettings as passed, so
                // they run even when the list was null or empty and nothing was stored.
                if (EntryPoint._controlPrism != null)
                {
                    EntryPoint._controlPrism.ResetSmartModePreviRecord();
                    EntryPoint._controlPrism.SetAllHuePlusSettings(prismSettings, componentCounts);
                }
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Unlike the Grid and HuePlus updates, an empty list is accepted here and replaces the
        /// stored Kraken settings; only null is ignored. Each entry is then written to the Kraken
        /// LED log.
        /// </summary>
        public void UpdateServerKrakenSetting(List<KrakenXMLOverview> krakenSettings)
        {
            lock (EntryPoint.LockForKrakenSetting)
            {
                if (krakenSettings != null)
                {
                    EntryPoint.KrakenSettingsList = new List<KrakenXMLOverview>(krakenSettings);
                    XMLProcessHelper.SaveXMLRecord(EntryPoint.KrakenSettingsList, "KrakenSettingsV2.xml");
                    for (int index = 0; index < EntryPoint.KrakenSettingsList.Count; index++)
                    {
                        // A try per entry means a failure while formatting one entry's log line
                        // does not stop the lines for the others.
                        try
                        {
                            RecordFlow.SaveDetectingKrakenLedSetting($"get update for {index} Kraken, IfStdCheck: {krakenSettings[index].StandardIsChecked}, StdR: {krakenSettings[index].Standard.R}, StdG: {krakenSettings[index].Standard.G}, StdB: {krakenSettings[index].Standard.B}, IfBrthCheck: {krakenSettings[index].BreathingIsChecked}, BrthR: {krakenSettings[index].Breathing.R}, BrthG: {krakenSettings[index].Breathing.G}, BrthB: {krakenSettings[index].Breathing.B}, IfBlnkCheck: {krakenSettings[index].BlinkIsChecked}, BlnkR: {krakenSettings[index].Blink.R}, BlnkG: {krakenSettings[index].Blink.G}, BlnkB: {krakenSettings[index].Blink.B} ");
                        }
                        catch (Exception error)
                        {
                            ErrorXMLProcess.ExceptionProcess(error);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a fixed true; the caller learns only that the hub answered the call.
        /// </summary>
        public bool DetectIfServerCanBeConnected()
        {
            return true;
        }
        /// <summary>
        /// Returns the minute snapshot at index from EntryPoint.MinDataList. On the first call the
        /// list is rebuilt if it holds fewer than MinuteCounts entries. Later calls read the cached
        /// list directly and throw if index is out of range.
        /// </summary>
        public MyComputer GetMinuteList(int index, bool isFirstInvoke)
        {
            if (isFirstInvoke)
            {
                try
                {
                    if (EntryPoint.MinDataList.Count < ConstStrings.MinuteCounts)
                    {
                        bool isAdjust = false;
                        // Only an empty list is reloaded from the JSON history. A list that is
                        // partly filled but short is left as it is, apart from trimming.
                        if (EntryPoint.MinDataList.Count == 0)
                        {
                            XMLProcessHelper.LoadJsonRecord<List<MyComputer>>(ref EntryPoint.MinDataList, "DataHistory-Minute.json", "DataHistory-Minute_damaged.json");
                            if (EntryPoint.MinDataList == null)
                                EntryPoint.MinDataList = new List<MyComputer>();
                            // The current snapshot is cloned to the front, so index 0 is the
                            // newest reading and later sampling into the shared computer object
                            // does not change it.
                            EntryPoint.MinDataList.Insert(0, EntryPoint._computer._aComputer.DeepClone());
                            isAdjust = true;
                        }
                        // isAdjust is true only when the list was just loaded, so continuity is
                        // adjusted only after a reload.
                        if (isAdjust)
                            CheckIfDataContiuous.SetByMinute(EntryPoint.MinDataList, ConstStrings.MinuteCounts);
                        // Trims from the end, dropping the oldest entries, until at most
                        // MinuteCounts remain.
                        while (EntryPoint.MinDataList.Count > ConstStrings.MinuteCounts)
                            EntryPoint.MinDataList.RemoveAt(EntryPoint.MinDataList.Count - 1);
                    }
                }
                catch (Exception error)
                {
                    // After an error the list is still adjusted and trimmed, so the index read
                    // below works on the same shape as the normal path.
                    ErrorXMLProcess.ExceptionProcess(error);
                    CheckIfDataContiuous.SetByMinute(EntryPoint.MinDataList, ConstStrings.MinuteCounts);
                    while (EntryPoint.MinDataList.Count > ConstStrings.MinuteCounts)
                        EntryPoint.MinDataList.RemoveAt(EntryPoint.MinDataList.Count - 1);
                }
                return EntryPoint.MinDataList[index];
            }
            else
            {
                return EntryPoint.MinDataList[index];
            }
        }
        public void ClearServerOldRawData()
        {
            EntryPoint._graphProcess.ClearOldRawData();
        }
        /// <summary>
        /// Builds the hourly history newest first. It loads the saved hours, merges newer points
        /// from the graph process, keeps at most 48, saves them without the current hour, and fills
        /// gaps. The returned list is EntryPoint._hourList itself, not a copy.
        /// </summary>
        public List<GraphXMLStructure> GetHourList()
        {
            List<GraphXMLStructure> newHourList = new List<GraphXMLStructure>();
            newHourList.Clear();
            try
            {
                bool isAdjust = false;
                EntryPoint._hourList.Clear();
                XMLProcessHelper.LoadXMLRecord<List<GraphXMLStructure>>(ref EntryPoint._hourList, "DataHistory-Hour.xml", "DataHistory-Hour_damaged.xml");
                EntryPoint._graphProcess.GetPeriodPoints("Hour", ConstStrings.HourCounts, newHourList, EntryPoint._computer);
                if (newHourList.Count > 0)
                {
                    // Walks the new points from last to first and inserts each at the front only
                    // when it is newer than the current head, so newest-first input keeps the
                    // merged list newest first. For example, with a head at hour 5 and new points
                    // for hours 7, 6 and 5, the walk skips 5, inserts 6, then inserts 7.
                    for (int index = newHourList.Count - 1; index > -1; index--)
                    {
                        // Packs the time into one sortable number: year×1000000 + month×10000 +
                        // day×100 + hour. Month 3, day 5, hour 14 adds 30000 + 500 + 14 = 30514 to
                        // the year part, so a later hour always gives a larger number.
                        ulong dataTime = (ulong)newHourList[index].NowTime.Year * 1000000 + (ulong)newHourList[index].NowTime.Month * 10000
                           + (ulong)newHourList[index].NowTime.Day * 100 + (ulong)newHourList[index].NowTime.Hour;
                        // With an empty saved list the head key stays 0, so every new point counts
                        // as newer.
                        ulong firstTime = 0;
                        if (EntryPoint._hourList.Count > 0)
                            firstTime = (ulong)EntryPoint._hourList[0].NowTime.Year * 1000000 + (ulong)EntryPoint._hourList[0].NowTime.Month * 10000
                          + (ulong)EntryPoint._hourList[0].NowTime.Day * 100 + (ulong)EntryPoint._hourList[0].NowTime.Hour;

                        if (dataTime > firstTime)
                        {
                            EntryPoint._hourList.Insert(0, newHourList[index]);
                            isAdjust = true;
                        }
                    }
                }
                if (EntryPoint._hourList.Count > 0)
                {
                    // Keeps at most 48 hours by removing the oldest entries from the end.
                    while (EntryPoint._hourList.Count > 48)
                        EntryPoint._hourList.RemoveAt(EntryPoint._hourList.Count - 1);
                    newHourList.Clear();
                    newHourList = new List<GraphXMLStructure>(EntryPoint._hourList);
                    // The copy written to file drops leading entries for the current clock hour,
                    // so the hour still in progress is not saved; the returned list keeps them.
                    while (newHourList.Count > 0 && newHourList[0].NowTime.Hour == DateTime.Now.Hour)
                        newHourList.RemoveAt(0);
                    // The file is written only when new points were merged and something remains
                    // after the current hour is removed.
                    if (isAdjust)
                        if (newHourList.Count > 0)
                            XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(newHourList, "DataHistory-Hour.xml");
                }

                // Gaps are filled on the full list, including the current hour, after saving.
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._hourList, "Hour", ConstStrings.HourCounts, EntryPoint._computer);
            }
            catch (Exception error)
            {
                // On error the gap-filled list is saved as it is, including any current-hour
                // entries.
                ErrorXMLProcess.ExceptionProcess(error);
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._hourList, "Hour", ConstStrings.HourCounts, EntryPoint._computer);
                XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(EntryPoint._hourList, "DataHistory-Hour.xml");
            }
            return EntryPoint._hourList;
        }
        /// <summary>
        /// Daily history for the week chart, merged the same way as GetHourList but with day keys.
        /// It loads from the year-history file, trims to WeekCounts, and writes nothing back.
        /// </summary>
        public List<GraphXMLStructure> GetWeekList()
        {
            try
            {
                EntryPoint._weekList.Clear();
                XMLProcessHelper.LoadXMLRecord<List<GraphXMLStructure>>(ref EntryPoint._weekList, EntryPoint._yearListDataPath, EntryPoint._yearListDataPathDamaged);

                List<GraphXMLStructure> newWeekList = new List<GraphXMLStructure>();
                newWeekList.Clear();
                EntryPoint._graphProcess.GetPeriodPoints("Day", ConstStrings.WeekCounts, newWeekList, EntryPoint._computer);
                if (newWeekList.Count > 0)
                {
                    for (int index = newWeekList.Count - 1; index > -1; index--)
                    {
                        // Day key is year×10000 + month×100 + day; for month 3, day 5 the
                        // month-and-day part is 300 + 5 = 305.
                        ulong dataTime = (ulong)newWeekList[index].NowTime.Year * 10000 + (ulong)newWeekList[index].NowTime.Month * 100
                            + (ulong)newWeekList[index].NowTime.Day;
                        ulong firstTime = 0;
                        if (EntryPoint._weekList.Count > 0)
                            firstTime = (ulong)EntryPoint._weekList[0].NowTime.Year * 10000 + (ulong)EntryPoint._weekList[0].NowTime.Month * 100 + (ulong)EntryPoint._weekList[0].NowTime.Day;

                        if (dataTime > firstTime)
                        {
                            EntryPoint._weekList.Insert(0, newWeekList[index]);
                        }
                    }
                }
                if (EntryPoint._weekList.Count > 0)
                {
                    // Caps the week list at WeekCounts, dropping the oldest days from the end.
                    while (EntryPoint._weekList.Count > ConstStrings.WeekCounts)
                        EntryPoint._weekList.RemoveAt(EntryPoint._weekList.Count - 1);
                }
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._weekList, "Day", ConstStrings.WeekCounts, EntryPoint._computer);
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._weekList, "Day", ConstStrings.WeekCounts, EntryPoint._computer);
            }
            return EntryPoint._weekList;
        }
        /// <summary>
        /// Daily history for the month chart: the same merge as GetHourList over 30 day points.
        /// When new points arrived, it is saved to DataHistory-Day.xml without today's entries.
        /// </summary>
        public List<GraphXMLStructure> GetMonthList()
        {
            try
            {
                bool isAdjust = false;
                EntryPoint._monthList.Clear();
                XMLProcessHelper.LoadXMLRecord<List<GraphXMLStructure>>(ref EntryPoint._monthList, "DataHistory-Day.xml", "DataHistory-Day_damaged.xml");

                List<GraphXMLStructure> newMonthList = new List<GraphXMLStructure>();
                newMonthList.Clear();
                EntryPoint._graphProcess.GetPeriodPoints("Day", 30, newMonthList, EntryPoint._computer);
                if (newMonthList.Count > 0)
                {
                    for (int index = newMonthList.Count - 1; index > -1; index--)
                    {
                        ulong dataTime = (ulong)newMonthList[index].NowTime.Year * 10000 + (ulong)newMonthList[index].NowTime.Month * 100
                            + (ulong)newMonthList[index].NowTime.Day;
                        ulong firstTime = 0;
                        if (EntryPoint._monthList.Count > 0)
                            firstTime = (ulong)EntryPoint._monthList[0].NowTime.Year * 10000 + (ulong)EntryPoint._monthList[0].NowTime.Month * 100 + (ulong)EntryPoint._monthList[0].NowTime.Day;

                        if (dataTime > firstTime)
                        {
                            EntryPoint._monthList.Insert(0, newMonthList[index]);
                            isAdjust = true;
                        }
                    }
                }
                if (EntryPoint._monthList.Count > 0)
                {
                    while (EntryPoint._monthList.Count > 30)
                        EntryPoint._monthList.RemoveAt(EntryPoint._monthList.Count - 1);
                    newMonthList.Clear();
                    newMonthList = new List<GraphXMLStructure>(EntryPoint._monthList);
                    // Only leading entries whose day of month equals today's are dropped; the test
                    // compares the day number alone, not the full date.
                    while (newMonthList.Count > 0 && newMonthList[0].NowTime.Day == DateTime.Now.Day)
                        newMonthList.RemoveAt(0);
                    if (isAdjust)
                        if (newMonthList.Count > 0)
                            XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(newMonthList, "DataHistory-Day.xml");
                }
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._monthList, "Day", 30, EntryPoint._computer);
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
                EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._monthList, "Day", 30, EntryPoint._computer);
                XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(EntryPoint._monthList, "DataHistory-Day.xml");
            }
            return EntryPoint._monthList;
        }
        /// <summary>
        /// On the first call, builds a 365-day history and splits it into 12 pages in
        /// EntryPoint._yearLists. Every call returns the page at index, so later calls read the
        /// pages built earlier, and index must be 0 to 11.
        /// </summary>
        public List<GraphXMLStructure> GetYearList(int index, bool isFirstInvoke)
        {
            if (isFirstInvoke)
            {
                try
                {
                    bool isAdjust = false;
                    EntryPoint._yearList.Clear();
                    XMLProcessHelper.LoadXMLRecord<List<GraphXMLStructure>>(ref EntryPoint._yearList, EntryPoint._yearListDataPath, EntryPoint._yearListDataPathDamaged);

                    List<GraphXMLStructure> newYearList = new List<GraphXMLStructure>();
                    newYearList.Clear();
                    EntryPoint._graphProcess.GetPeriodPoints("Day", 365, newYearList, EntryPoint._computer);
                    if (newYearList.Count > 0)
                    {
                        for (int pointIndex = newYearList.Count - 1; pointIndex > -1; pointIndex--)
                        {
                            ulong dataTime = (ulong)newYearList[pointIndex].NowTime.Year * 10000 + (ulong)newYearList[pointIndex].NowTime.Month * 100
                               + (ulong)newYearList[pointIndex].NowTime.Day;
                            ulong firstTime = 0;
                            if (EntryPoint._yearList.Count > 0)
                                firstTime = (ulong)EntryPoint._yearList[0].NowTime.Year * 10000 + (ulong)EntryPoint._yearList[0].NowTime.Month * 100 + (ulong)EntryPoint._yearList[0].NowTime.Day;

                            if (dataTime > firstTime)
                            {
                                EntryPoint._yearList.Insert(0, newYearList[pointIndex]);
                                isAdjust = true;
                            }
                        }
                    }
                    // Caps the history at 365 days, removing the oldest from the end. CutYearList
                    // later needs at least 365 entries to fill every page.
                    if (EntryPoint._yearList.Count > 0)
                    {
                        while (EntryPoint._yearList.Count > 365)
                            EntryPoint._yearList.RemoveAt(EntryPoint._yearList.Count - 1);
                        newYearList.Clear();
                        newYearList = new List<GraphXMLStructure>(EntryPoint._yearList);
                        while (newYearList.Count > 0 && newYearList[0].NowTime.Day == DateTime.Now.Day)
                            newYearList.RemoveAt(0);
                        if (isAdjust)
                            if (newYearList.Count > 0)
                                XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(newYearList, EntryPoint._yearListDataPath);
                    }
                    EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._yearList, "Day", 365, EntryPoint._computer);

                    // CutYearList clears and fills the pages, so they must exist first;
                    // BuildYearLists replaces all 12 with new lists.
                    BuildYearLists();
                    CutYearList();
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                    EntryPoint._graphProcess.InsertNoDataPoint(EntryPoint._yearList, "Day", 365, EntryPoint._computer);
                    BuildYearLists();
                    CutYearList();
                    // After an error the gap-filled list is saved whole, including today's
                    // entries.
                    XMLProcessHelper.SaveXMLRecord<List<GraphXMLStructure>>(EntryPoint._yearList, EntryPoint._yearListDataPath);
                }
            }
            return EntryPoint._yearLists[index];
        }
        /// <summary>
        /// Returns one page of at most 30 notification records. The records are reloaded from the
        /// file on every call.
        /// </summary>
        public List<DataXMLRecord.NotificationXMLStructure> GetNotifications(int index)
        {
            return CutNotifiAndSend(index);
        }
        /// <summary>
        /// 計算清單列數
        /// </summary>
        public int GetListCountsOfNotification()
        {
            // The page count is the ceiling of Count / 30. For example, 65 records give 2 full
            // pages plus 1 for the remaining 5, so 3.
            EntryPoint._notificationHistory.Clear();
            XMLProcessHelper.LoadXMLRecord(ref EntryPoint._notificationHistory, "NotificationRecords.xml", "NotificationRecords_damaged.xml");
            int notificationCount = 0;
            notificationCount = EntryPoint._notificationHistory.Count / 30;
            if (EntryPoint._notificationHistory.Count % 30 > 0) notificationCount++;
            return notificationCount;
        }
        /// <summary>
        /// 切割清單
        /// </summary>
        List<DataXMLRecord.NotificationXMLStructure> CutNotifiAndSend(int index)
        {
            // Slices the history into 30-record pages: pages 0 to count-2 take 30 each and the
            // last takes the rest, so 65 records give pages of 30, 30 and 5. With no records the
            // count is 0, the last-page index becomes -1, and the catch returns an empty list.
            List<DataXMLRecord.NotificationXMLStructure>[] notificationList;
            try
            {
                int notificationCount = GetListCountsOfNotification();
                notificationList = new List<DataXMLRecord.NotificationXMLStructure>[notificationCount];
                for (int allCount = 0; allCount < notificationCount - 1; allCount++)
                {
                    notificationList[allCount] = new List<DataXMLRecord.NotificationXMLStructure>();
                    notificationList[allCount].AddRange(new List<DataXMLRecord.NotificationXMLStructure>(EntryPoint._notificationHistory.GetRange((allCount) * 30, 30)));
                }
                notificationList[notificationCount - 1] = new List<DataXMLRecord.NotificationXMLStructure>();
                notificationList[notificationCount - 1].AddRange(new List<DataXMLRecord.NotificationXMLStructure>(EntryPoint._notificationHistory.GetRange((notificationCount - 1) * 30, EntryPoint._notificationHistory.Count - (notificationCount - 1) * 30)));

                // An index past the end falls back to the last page. A negative index throws into
                // the catch, which returns an empty list.
                if (index < notificationCount)
                    return notificationList[index];
                else
                    return notificationList[notificationCount - 1];
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
                notificationList = new List<DataXMLRecord.NotificationXMLStructure>[1];
                notificationList[0] = new List<DataXMLRecord.NotificationXMLStructure>();
                return notificationList[0];
            }
        }

        void ClearLists()
        {
            EntryPoint._hourList.Clear();
            EntryPoint._weekList.Clear();
            EntryPoint._monthList.Clear();
            EntryPoint._yearList.Clear();
        }

        void FillLists()
        {
            EntryPoint._graphProcess.GetPeriodPoints("Hour", ConstStrings.HourCounts, EntryPoint._hourList, EntryPoint._computer);
            EntryPoint._graphProcess.GetPeriodPoints("Day", ConstStrings.WeekCounts, EntryPoint._weekList, EntryPoint._computer);
            EntryPoint._graphProcess.GetPeriodPoints("Day", 30, EntryPoint._monthList, EntryPoint._computer);
            EntryPoint._graphProcess.GetPeriodPoints("Day", 365, EntryPoint._yearList, EntryPoint._computer);
        }

        /// <summary>
        /// Replaces all 12 year pages with new empty lists; the array must already have at least 12
        /// slots.
        /// </summary>
        void BuildYearLists()
        {
            for (int index = 0; index < 12; index++)
                EntryPoint._yearLists[index] = new List<GraphXMLStructure>();
        }
        void ClearYearLists()
        {
            for (int index = 0; index < 12; index++)
                EntryPoint._yearLists[index].Clear();
        }
        /// <summary>
        /// Splits the 365-day list into 11 pages of 30 (entries 0 to 329) and a last page of 35
        /// (entries 330 to 364). A shorter list makes GetRange throw; that is logged, and the pages
        /// keep whatever was filled up to that point.
        /// </summary>
        void CutYearList()
        {
            try
            {
                ClearYearLists();
                for (int index = 0; index < 11; index++)
                    EntryPoint._yearLists[index].AddRange(new List<GraphXMLStructure>(EntryPoint._yearList.GetRange(30 * index, 30)));
                EntryPoint._yearLists[11].AddRange(new List<GraphXMLStructure>(EntryPoint._yearList.GetRange(330, 35)));
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Sets the in-memory link flag. When the first saved account has a non-empty Account, it
        /// also writes the same flag to the accounts file.
        /// </summary>
        public void SetIfThisPcLinked(bool ifLinked)
        {
            try
            {
                LoginAccountAPI.IfThisPcLinked = ifLinked;
                var recordAccount = new List<LoginAccountXmlStructure>();
                recordAccount.Clear();
                XMLProcessHelper.LoadXMLRecord(ref recordAccount, LoginAccountAPI.AccountsPath, LoginAccountAPI.AccountsPathDamaged);
                // Only the first saved account is updated; any other entries are saved back
                // unchanged.
                if (recordAccount.Count > 0)
                {
                    if (recordAccount[0].Account != "")
                    {
                        recordAccount[0].IfThisPcLinked = ifLinked;
                        XMLProcessHelper.SaveXMLRecord(recordAccount, LoginAccountAPI.AccountsPath);
                    }
                }
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Login results are strings, and only the exact text "True" counts as success. On success,
        /// the mail address and the returned token become the credentials remote connections must
        /// present, replacing any earlier login.
        /// </summary>
        public string AuthenticateAccount(string mailAddress, string password)
        {
            Message logInfo = new Message();
            var result = LoginAccountAPI.AuthenticateAccount(logInfo, mailAddress, password);
            if (result == "True")
            {
                _currentUser = mailAddress;
                _password = logInfo.Token;
                EntryPoint.RegisterForRemoteCommands(mailAddress);
            }
            return result;
        }
        /// <summary>
        /// Same success handling as AuthenticateAccount, for logins through an external account
        /// type.
        /// </summary>
        public string AuthenticateExternalAccount(string mailAddress, string socialID, string userName, string accountType)
        {
            Message logInfo = new Message();
            var result = LoginAccountAPI.AuthenticateExternalAccount(logInfo, mailAddress, socialID, userName, accountType);
            if (result == "True")
            {
                _currentUser = mailAddress;
                _password = logInfo.Token;
                EntryPoint.RegisterForRemoteCommands(mailAddress);
            }
            return result;
        }
        public string GetUserName()
        {
            return LoginAccountAPI.UserName;
        }
        /// <summary>
        /// Returns the stored login token, which remote clients send as their password to
        /// ValidateConnection.
        /// </summary>
        public string GetAuthenticateToken()
        {
            return _password;
        }
        public string RegisterAccount(string mailAddress, string password)
        {
            return LoginAccountAPI.RegisterAccount(new Message(), mailAddress, password);
        }
        public AccountPcData[] GetAccountAllPcData(string mailAddress)
        {
            return LoginAccountAPI.GetAccountAllPcData(mailAddress);
        }
        public void UnlinkSpecificPcDataOfAccount(string email, string hostName)
        {
            LoginAccountAPI.UnlinkSpecificPcOfAccount(email, hostName);
        }
        public void UpdateHostNickname(string hostName, string hostNickname)
        {
            LoginAccountAPI.UpdateHostNickName(hostName, hostNickname);
        }
        /// <summary>
        /// Logging out clears the link flag, calls SaveAccountIfNotExist with an empty name, and
        /// stops the back-end connection. Only a loopback caller also clears the stored user and
        /// token, so a remote client logging out leaves the remote-access credentials in place.
        /// </summary>
        public void SetLoginStatus(bool ifAccountLogin)
        {
            LoginAccountAPI.IfAnyAccountLogin = ifAccountLogin;
            if (!ifAccountLogin)
            {
                LoginAccountAPI.IfSetThisPcLink = ifAccountLogin;
                LoginAccountAPI.SaveAccountIfNotExist("");
                CallBackEndService.StopConn();
                if (GetClientIpAddress() == "::1")
                {
                    _currentUser = string.Empty;
                    _password = string.Empty;
                }
            }
        }
        /// <summary>
        /// Order matters: the link flag is set first, then saved through SetIfThisPcLinked, and
        /// then the PC addresses are updated for the latest account.
        /// </summary>
        public void UpdateThisPcDataIfLinkThisPc()
        {
            LoginAccountAPI.IfSetThisPcLink = true;
            SetIfThisPcLinked(true);
            LoginAccountAPI.UpdateThisPcIpsForLatestAccount();
        }
        /// <summary>
        /// Removes this PC's data for the first saved account, and only when that account name is
        /// non-empty.
        /// </summary>
        public void RevomeThisPcDataIfUnlink()
        {
            var recordAccount = new List<LoginAccountXmlStructure>();
            recordAccount.Clear();
            //Load SavedAccount
            XMLProcessHelper.LoadXMLRecord(ref recordAccount, LoginAccountAPI.AccountsPath, LoginAccountAPI.AccountsPathDamaged);
            if (recordAccount.Count > 0)
                if (recordAccount[0].Account != "")
                    LoginAccountAPI.RevomeThisPcDataForPreviousAccount(recordAccount);
        }
        /// <summary>
        /// Deletes any previous dump, pauses 200 ms, then writes a new hwinfo.hwt in the working
        /// directory. Errors are logged, and a failed delete skips generation.
        /// </summary>
        public void GenerateCPUIDDump()
        {
            try
            {
                if (System.IO.File.Exists("hwinfo.hwt"))
                    System.IO.File.Delete("hwinfo.hwt");
                Thread.Sleep(200);
                EntryPoint._cpuid.GenerateDump("hwinfo.hwt");
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
        }
        /// <summary>
        /// Sets a process-wide detection flag; it is not saved to disk here.
        /// </summary>
        public void SetTopAppDetectionOption(bool enable)
        {
            HardwareDetectionOptions.TopApp = enable;
        }
    }
}
