/*
 * Lists the machine's network interfaces by their IPv4 addresses, giving a flat list in which an
 * interface with two IPv4 addresses appears twice and one with only IPv6 addresses doesn't appear
 * at all.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace dmslib
{
    public class NetworkAdapters
    {
        public class Parameters
        {
            public string Name;
            public string Description;
            public IPAddress Ip;
            /// <summary>
            /// Holds the interface's OperationalStatus value, which every entry of that interface
            /// shares.
            /// </summary>
            public OperationalStatus isUp;
        }

        // One entry per IPv4 address of each network interface.
        public static List<Parameters> GetList()
        {
            List<Parameters> list = new List<Parameters>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork)
                        list.Add(new Parameters { Name = ni.Name, Description = ni.Description, Ip = a.Address, isUp = ni.OperationalStatus });
            return list;
        }
    }
}
