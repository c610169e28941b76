/*
 * Lists the IPv4 addresses of the machine's Ethernet and Wi-Fi adapters and returns one
 * netAdapterInfo for each address. Each item has the adapter's name, type, description, subnet
 * mask and first gateway. Adapters of any other interface type are skipped.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Bravenex.LegacyZendalorModel
{
    public class netAdapterInfo
    {        
        public string Description { get; set; }
        public string Gateway { get; set; }
        public string IP { get; set; }
        public string NetMask { get; set; }
        public string NetworkName { get; set; }
        public string NetworkType { get; set; }       

        public static IList<netAdapterInfo> GetAdapterList()
        {
            List<netAdapterInfo> list = new List<netAdapterInfo>();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                    {
                        // The mask check and the InterNetwork check keep only IPv4 entries. An
                        // adapter with two IPv4 addresses gives two items with the same name,
                        // description and gateway.
                        if (ip.IPv4Mask != null && ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            netAdapterInfo item = new netAdapterInfo();
                            item.IP = ip.Address.ToString();
                            item.NetMask = ip.IPv4Mask.ToString();
                            // Only the first gateway address is kept. The value is an empty
                            // string, not null, when the adapter has no gateway.
                            item.Gateway = adapterProperties.GatewayAddresses.Count > 0
                                ? adapterProperties.GatewayAddresses[0].Address.ToString()
                                : string.Empty;
                            item.NetworkName = adapter.Name;
                            item.NetworkType = adapter.NetworkInterfaceType.ToString();
                            item.Description = adapter.Description;
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }
    }
}
