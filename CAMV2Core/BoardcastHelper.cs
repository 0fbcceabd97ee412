/*
 * Announces this machine on the local network by sending a UDP broadcast for each IPv4 address it
 * has, each carrying the host name and that address as JSON. ListIP collects address and mask
 * pairs from the interfaces. GetBroadcastAddress turns each pair into its subnet's broadcast
 * address. BroadcastMessage sends one datagram to each of those addresses on the given port, and
 * StartBoardcasting repeats this on a background loop.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CAMV2.Core
{
    public static class BoardcastHelper
    {
        /// <summary>
        /// Maps each IPv4 address of an up, non-loopback interface to its mask; an address on two
        /// interfaces is kept once.
        /// </summary>
        private static Dictionary<string, string> ListIP()
        {
            Dictionary<string, string> ips = new Dictionary<string, string>();
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var n in networks)
            {
                if (n.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                if (n.OperationalStatus != OperationalStatus.Up) continue;
               
                UnicastIPAddressInformationCollection addresses = n.GetIPProperties().UnicastAddresses;
                foreach (var address in addresses)
                {
                    // Only IPv4 addresses are kept, because subnet broadcast and the mask apply
                    // only to IPv4.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        ips[address.Address.ToString()] = address.IPv4Mask.ToString();
                }
            }

            return ips;
        }

        private static string GetBroadcastAddress(string ipAddress, string subnetMask)
        {
            IPAddress hostAddress = IPAddress.Parse(ipAddress);
            IPAddress maskAddress = IPAddress.Parse(subnetMask);

            byte[] hostAdressBytes = hostAddress.GetAddressBytes();
            byte[] maskAdressBytes = maskAddress.GetAddressBytes();

            if (hostAdressBytes.Length != maskAdressBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[hostAdressBytes.Length];

            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                // XOR with 255 inverts the mask byte, so 255 becomes 0 and keeps the network byte,
                // while 0 becomes 255 and fills the host byte.
                broadcastAddress[i] = (byte)(hostAdressBytes[i] | (maskAdressBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress).ToString();
        }

        private static void BroadcastMessage(int port)
        {
            // A new socket is opened on each pass and disposed when the pass ends.
            using (Socket broadcastSocket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Dgram,
                ProtocolType.Udp))
            {
                // Broadcast must be allowed on the socket, or SendTo a broadcast address fails.
                broadcastSocket.EnableBroadcast = true;
                broadcastSocket.SetSocketOption(
                      SocketOptionLevel.Socket,
                      SocketOptionName.Broadcast, true);
                
                foreach (var ip in ListIP())
                {
                    var addrEP = new IPEndPoint(
                           IPAddress.Parse(GetBroadcastAddress(ip.Key, ip.Value)), port);

                    // IP is the interface's own address rather than the broadcast address, so a
                    // listener learns which address reaches this host on its subnet.
                    BoardcastingData data = new BoardcastingData { HostName = Dns.GetHostName(), IP=ip.Key };
                    string jsonRecord = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                    // Encoding.ASCII replaces any non-ASCII character in the host name with '?'.
                    byte[] sendBuf = Encoding.ASCII.GetBytes(jsonRecord);

                    // If a send throws, the remaining addresses are skipped for this pass, and the
                    // caller logs the error and tries again after 500 ms.
                    broadcastSocket.SendTo(sendBuf, addrEP);
                }

            }
        }

        /// <summary>
        /// Announces every half second on port 2333 until the process ends; the loop has no exit,
        /// a failed pass is logged and the next one goes on, and this call blocks on console input.
        /// </summary>
        public static void StartBoardcasting()
        {
            // The loop runs on a thread-pool thread, so the caller is free to wait on the console.
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        BroadcastMessage(2333);
                    }
                    catch (Exception error)
                    {
                        XMLRecord.ErrorXMLProcess.ExceptionProcess(error);
                    }
                    Thread.Sleep(500);
                }
            });

            Console.ReadLine();
        }
    }

}
