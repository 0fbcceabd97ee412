/*
 * Talks to a SignalR hub whose address comes from the RemoteCommandHubUrl app setting, identifying
 * itself with user and ip headers. RegisterServer keeps one static connection that answers
 * liveness checks. On Grid or Kraken commands, that connection rebuilds the shared settings lists
 * from JSON parameters and passes them to ComputerDataHub. ClientChangeComponentSetting opens a
 * separate short-lived connection to send one command, and StopConn closes the registered
 * connection.
 */
using CAMV2.Core.XMLRecord;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace CAMV2.Core
{
    public class CallBackEndService
    {
        private static HubConnection _serverConn = null;
        private static IHubProxy _commandProxy = null;

        public static List<KrakenXMLOverview> KrakenSettingsList = new List<KrakenXMLOverview>();
        public static List<GridXMLOverview> GridSettingsList = new List<GridXMLOverview>();
        /// <summary>
        /// Opens the long-lived hub connection that receives commands; a failure to connect or to
        /// register is logged.
        /// </summary>
        public static async void RegisterServer(string account, string hostIp, string hostName)
        {
            _serverConn = new HubConnection(ConfigurationManager.AppSettings["RemoteCommandHubUrl"]);
            _serverConn.Headers.Add("user", account);
            _serverConn.Headers.Add("ip", hostIp+"_"+hostName);
            _commandProxy = _serverConn.CreateHubProxy("ProxyCommandHub");
            _commandProxy.On<string>("IsServerAlive", callid =>
            {
                // Echoes the call id with true so the hub can match this reply to its check.
                _commandProxy.Invoke("IsServerAlive_Response", true, callid);
            });
            _commandProxy.On<string, Dictionary<string, string>>("SendCommand", (command, parameters) =>
            {

                // Notification commands are ignored, and commands other than Grid and Kraken also
                // do nothing.
                if (command == "Notification")
                {

                    return;
                }
                if (command == "Grid")
                {
                    // The static list is cleared before it is filled, so each command replaces all
                    // earlier settings.
                    GetGridSettings(parameters);
                    new ComputerDataHub().UpdateServerGridSetting(GridSettingsList);
                }
                else if (command == "Kraken")
                {
                    GetKrakenSettings(parameters);
                    new ComputerDataHub().UpdateServerKrakenSetting(KrakenSettingsList);
                }

            });
      
            _commandProxy.On<string, Dictionary<string, string>, string>("SendCommandWithResponse", async (command, parameters, callid) =>
            {
                // Replies with fixed text, whatever the command and parameters are.
                await _commandProxy.Invoke("SendCommandWithResponse_Response", "done(response)", callid);
            });

            try
            {
                // The handlers are attached before Start, so messages that arrive right after
                // connecting are handled.
                await _serverConn.Start();
                await _commandProxy.Invoke("RegisterServer");
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }

            
        }

        public static void StopConn()
        {
            // Does nothing if RegisterServer has not run.
            if (_serverConn != null)
            {
                _serverConn.Stop();
            }
        }


        /// <summary>
        /// Being async void, this call cannot be awaited and returns to the caller at its first
        /// await.
        /// </summary>
        public static async void ClientChangeComponentSetting(string account, string hostIp, string hostName, string component, Dictionary<string, string> settings)
        {
            HubConnection serverConn = new HubConnection(ConfigurationManager.AppSettings["RemoteCommandHubUrl"]);
            serverConn.Headers.Add("user", account);
            serverConn.Headers.Add("ip", hostIp + "_" + hostName);
            IHubProxy commandProxy = serverConn.CreateHubProxy("ProxyCommandHub");

            try
            {
                await serverConn.Start();
                await commandProxy.Invoke("SendCommand", component, settings);
            }
            catch (Exception error)
            {
                ErrorXMLProcess.ExceptionProcess(error);
            }
            // The connection is stopped whether or not the send succeeded.
            serverConn.Stop();
        }


        /// <summary>
        /// An entry is taken only if its key contains "Kraken" plus the entry's position in the
        /// enumeration. With keys Kraken0 and Kraken1, both are taken, but if an unrelated key
        /// comes first, Kraken0 sits at position 1 and is skipped.
        /// </summary>
        private static void GetKrakenSettings(Dictionary<string, string> parameters)
        {
            KrakenSettingsList.Clear();
            int index = 0;
            foreach (var para in parameters)
            {
                if (para.Key.Contains("Kraken" + index))
                {
                    KrakenSettingsList.Add(JsonConvert.DeserializeObject<KrakenXMLOverview>(para.Value));
                }
                index++;
            }
        }

        /// <summary>
        /// Matches keys by position in the same way, using "Grid" plus the index.
        /// </summary>
        private static void GetGridSettings(Dictionary<string, string> parameters)
        {
            GridSettingsList.Clear();
            int index = 0;
            foreach (var para in parameters)
            {
                if (para.Key.Contains("Grid" + index))
                {
                    GridSettingsList.Add(JsonConvert.DeserializeObject<GridXMLOverview>(para.Value));
                }
                index++;
            }
        }
    }
}
