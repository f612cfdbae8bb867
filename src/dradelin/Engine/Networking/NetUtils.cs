/*
 * Looks up this machine's own host name through DNS and keeps only its IPv4 addresses. One method
 * returns all of them; the other returns the first one as text, or loopback when the network
 * manager is offline.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using dradelin.Game.Networking;

namespace dradelin.Engine.Networking
{
    static class NetUtils
    {
        /// <summary>
        /// Returns an empty array when the host has no IPv4 address, since IPv6 entries are
        /// skipped.
        /// </summary>
        public static IPAddress[] GetIPAddresses()
        {
            List<IPAddress> listIP = new List<IPAddress>();
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    listIP.Add(ip);
                }
            }
            return listIP.ToArray();
        }

        /// <summary>
        /// Returns the first IPv4 address in DNS order and throws when there is none. Offline mode
        /// skips the lookup entirely.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            //Local offline : force local ip
            if (NetManager.instance.offline)
            {
                return "127.0.0.1";
            }

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new System.Exception("Local IP Address Not Found!");
        }
    }
}
