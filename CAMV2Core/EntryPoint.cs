using CAMV2.Core.XMLRecord;
using CAMV2.Hardware;
using CAMV2.Hardware.Detect;
using Microsoft.Owin.Hosting;
using NetFwTypeLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using static CAMV2.Data.HardwareStructure;

namespace CAMV2.Core
{
    /// <summary>
    /// The server program: starts the detector, the controllers and the web host, then runs until
    /// Enter is pressed. The hub and the remoting object share the state held here.
    /// </summary>
    public static class EntryPoint
    {
        /// <summary>
        /// Port of the web host; the firewall rule opens the same port.
        /// </summary>
        public const string ServerUrl = "http://*:9143/";

        /// <summary>
        /// The in-game overlay reaches CAMRemoteObject at ipc://CAMV2/CAMRemoteObject.
        /// </summary>
        public const string RemotingPortName = "CAMV2";
        public const string RemotingObjectUri = "CAMRemoteObject";

        public const string _notificationSettingPath = "NotificationSettings.xml";
        public const string _notificationSettingPathDamaged = "NotificationSettings_damaged.xml";
        public const string _gridNotificationSettingPath = "GridNotificationSettings.xml";
        public const string _gridNotificationSettingPathDamaged = "GridNotificationSettings_damaged.xml";
        public const string _krakenNotificationSettingPath = "KrakenNotificationSettings.xml";
        public const string _krakenNotificationSettingPathDamaged = "KrakenNotificationSettings_damaged.xml";
        public const string _yearListDataPath = "DataHistory-Year.xml";
        public const string _yearListDataPathDamaged = "DataHistory-Year_damaged.xml";

        public static HardwareDetector.Computer _computer;
        public static CPUIDSDK _cpuid;
        public static KrakenControl _controlKraken;
        public static GridControl _controlGrid;
        public static HuePlusControl _controlPrism;
        public static NotificationXMLRecord _notificationProcess;
        public static GraphXMLRecord _graphProcess;

        public static NotificationSettingXMLStructure BasicNotificaionSettings = new NotificationSettingXMLStructure();
        public static List<GridNotifySettingXMLStructure> GridNotifySettingList = new List<GridNotifySettingXMLStructure>();
        public static List<KrakenNotifySettingXMLStructure> KrakenNotifySettingList = new List<KrakenNotifySettingXMLStructure>();
        public static List<KrakenXMLOverview> KrakenSettingsList = new List<KrakenXMLOverview>();
        public static List<GridXMLOverview> GridSettingsList = new List<GridXMLOverview>();
        public static List<HuePlusXmlStructure> HuePlusSettingsList = new List<HuePlusXmlStructure>();
        public static object LockForKrakenSetting = new object();
        public static object LockForGridSetting = new object();
        public static object LockForHuePlusSetting = new object();

        public static List<MyComputer> MinDataList = new List<MyComputer>();
        public static List<GraphXMLStructure> _hourList = new List<GraphXMLStructure>();
        public static List<GraphXMLStructure> _weekList = new List<GraphXMLStructure>();
        public static List<GraphXMLStructure> _monthList = new List<GraphXMLStructure>();
        public static List<GraphXMLStructure> _yearList = new List<GraphXMLStructure>();
        public static List<GraphXMLStructure>[] _yearLists = new List<GraphXMLStructure>[12];
        public static List<DataXMLRecord.NotificationXMLStructure> _notificationHistory = new List<DataXMLRecord.NotificationXMLStructure>();

        public static void Main(string[] args)
        {
            // The record loaders check a file in the current folder and read it under BasePath.
            Directory.SetCurrentDirectory(GlobalSettings.BasePath);

            _computer = new HardwareDetector.Computer();
            _cpuid = new CPUIDSDK();
            _computer.SetSDK(_cpuid);
            _computer.BuildAllComponents();
            new Thread(UpdateLoop) { IsBackground = true }.Start();

            _controlKraken = new KrakenControl(_computer);
            _controlGrid = new GridControl(_computer);
            _controlPrism = new HuePlusControl(_computer);
            _notificationProcess = new NotificationXMLRecord();
            _graphProcess = new GraphXMLRecord();

            ComputerDataHub.InternalGetNotificationSettings();
            _notificationProcess.SetAlertLimits(BasicNotificaionSettings);
            ComputerDataHub.GetGridNotificationSettings();
            ComputerDataHub.GetKrakenNotificationSettings();
            XMLProcessHelper.LoadXMLRecord(ref KrakenSettingsList, "KrakenSettingsV2.xml", "KrakenSettingsV2_damaged.xml");
            XMLProcessHelper.LoadXMLRecord(ref GridSettingsList, "GridSettingsV2.xml", "GridSettingsV2_damaged.xml");
            XMLProcessHelper.LoadXMLRecord(ref HuePlusSettingsList, "HuePlusSettingsV2.xml", "HuePlusSettingsV2_damaged.xml");
            HuePlusAudioProcessor.HuePlusSettingsList = HuePlusSettingsList;
            _controlGrid.Start(() => GridSettingsList);
            _controlPrism.Start();

            new Thread(KrakenLoop) { IsBackground = true }.Start();
            StartRemoting();

            WebApp.Start<Startup>(ServerUrl);
            try
            {
                FirewallController.AuthorizeApplication("CAMV2", Assembly.GetEntryAssembly().Location, NET_FW_SCOPE_.NET_FW_SCOPE_ALL, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
            RecordFlow.SaveServerStartReport("Server started on " + ServerUrl);
            new Thread(RecordEveryMinute) { IsBackground = true }.Start();
            RegisterSavedAccountForRemoteCommands();

            BoardcastHelper.StartBoardcasting();
        }

        /// <summary>
        /// Serves one CAMRemoteObject to the in-game overlay over an IPC channel.
        /// </summary>
        private static void StartRemoting()
        {
            ChannelServices.RegisterChannel(new IpcChannel(RemotingPortName), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(CAMRemoteObject), RemotingObjectUri, WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Reads the hardware once a second, then checks the readings against the alert limits
        /// (the notification controller is created just after this thread starts).
        /// </summary>
        private static void UpdateLoop()
        {
            while (true)
            {
                try
                {
                    _computer.Update();
                    _notificationProcess?.CheckNotifications(_computer._aComputer);
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Once a minute stores a graph point of the current readings and puts the snapshot first
        /// in the minute list (one a minute, the last 60), which DataHistory-Minute.json keeps over
        /// a restart.
        /// </summary>
        private static void RecordEveryMinute()
        {
            while (true)
            {
                Thread.Sleep(60000);
                try
                {
                    _graphProcess.SaveXML(new GraphXMLStructure(), _computer);

                    List<MyComputer> minutes = new List<MyComputer>(MinDataList);
                    if (minutes.Count == 0)
                        XMLProcessHelper.LoadJsonRecord(ref minutes, ConstStrings.MinuteListDataPath, ConstStrings.MinuteListDataPathDamaged);
                    if (minutes == null)
                        minutes = new List<MyComputer>();
                    minutes.Insert(0, _computer._aComputer.DeepClone());
                    CheckIfDataContiuous.SetByMinute(minutes, ConstStrings.MinuteCounts);
                    MinDataList = minutes;
                    XMLProcessHelper.SaveJsonRecord(MinDataList, ConstStrings.MinuteListDataPath);
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                }
            }
        }

        /// <summary>
        /// The cooler loop: once a second follows the number of coolers (reopening them and applying
        /// their saved notification settings when it changes), then runs a pass of the cooler
        /// controller with the cooler settings in force.
        /// </summary>
        private static void KrakenLoop()
        {
            bool firstPass = true;
            while (true)
            {
                try
                {
                    // The first call also opens the coolers found; later calls only count them.
                    _controlKraken.GetKrakenCountsAndDynamicID();
                    bool countChanged = KrakenControl.KrakenCount != KrakenControl.PreviousKrakenCount;
                    if (countChanged)
                    {
                        _controlKraken.IfKrakenCountsChange();
                        if (KrakenControl.KrakenCount == 0)
                            _computer._aComputer.KrakenCooler = null;
                    }
                    if (countChanged || firstPass)
                        ComputerDataHub.GetKrakenNotificationSettings();
                    firstPass = false;
                    lock (LockForKrakenSetting)
                    {
                        _controlKraken.UpdateKraken(KrakenSettingsList);
                    }
                }
                catch (Exception error)
                {
                    ErrorXMLProcess.ExceptionProcess(error);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Registers this PC at the remote command hub for the account, in place of an earlier
        /// registration.
        /// </summary>
        public static void RegisterForRemoteCommands(string account)
        {
            CallBackEndService.StopConn();
            CallBackEndService.RegisterServer(account, LoginAccountAPI.LocalHostIps, LoginAccountAPI.HostName);
        }

        /// <summary>
        /// At the start: registers for the account signed in when the server last ran, if any.
        /// </summary>
        private static void RegisterSavedAccountForRemoteCommands()
        {
            var savedAccounts = new List<LoginAccountXmlStructure>();
            XMLProcessHelper.LoadXMLRecord(ref savedAccounts, LoginAccountAPI.AccountsPath, LoginAccountAPI.AccountsPathDamaged);
            if (savedAccounts.Count > 0 && !string.IsNullOrEmpty(savedAccounts[0].Account))
                RegisterForRemoteCommands(savedAccounts[0].Account);
        }
    }
}
