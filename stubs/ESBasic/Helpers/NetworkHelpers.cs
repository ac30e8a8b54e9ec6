// Stand-in for the ESBasic library's machine and network helpers.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ESBasic.Helpers
{
    public static class MachineHelper
    {
        /// <summary>
        /// The MAC addresses of the network interfaces that have one.
        /// </summary>
        public static IList<string> GetMacAddress()
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = nic.GetPhysicalAddress().ToString();
                if (mac.Length > 0)
                {
                    list.Add(mac);
                }
            }
            return list;
        }
    }

    public static class NetworkHelper
    {
        /// <summary>
        /// The machine's first IPv4 address, or null when it has none.
        /// </summary>
        public static string GetFirstIP()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }
            return null;
        }
    }
}
