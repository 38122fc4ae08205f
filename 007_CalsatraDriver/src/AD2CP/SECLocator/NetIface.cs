/*
 * Bundles one usable network interface with the IPv4 unicast address chosen for it; Protocol keeps
 * one per interface and binds a multicast socket to that address.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class NetIface
    {
        public UnicastIPAddressInformation unicastIPAddressInformation;
        public NetworkInterface networkInterface;
        public IPAddress ipAddress;

        public NetIface(NetworkInterface networkInterface, UnicastIPAddressInformation unicastIPAddressInformation, IPAddress ipAddress)
        {
            this.networkInterface = networkInterface;
            this.unicastIPAddressInformation = unicastIPAddressInformation;
            this.ipAddress = ipAddress;
        }
    }
}
