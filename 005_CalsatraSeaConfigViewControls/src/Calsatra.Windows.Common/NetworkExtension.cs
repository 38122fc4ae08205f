using System.Net;
using System.Net.Sockets;

namespace Calsatra.Windows.Common
{
    public static class NetworkExtension
    {
        /// <summary>
        /// True when two IPv4 hosts reach each other directly: each one's network part (under its own mask) holds the
        /// other. A missing mask is not checked.
        /// </summary>
        public static bool IsInSameSubnet(IPAddress address, IPAddress mask, IPAddress otherAddress, IPAddress otherMask)
        {
            if (address == null || otherAddress == null
                || address.AddressFamily != AddressFamily.InterNetwork || otherAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            return SameNetwork(address, otherAddress, mask) && SameNetwork(address, otherAddress, otherMask);
        }

        private static bool SameNetwork(IPAddress a, IPAddress b, IPAddress mask)
        {
            if (mask == null)
            {
                return true;
            }
            byte[] aBytes = a.GetAddressBytes();
            byte[] bBytes = b.GetAddressBytes();
            byte[] maskBytes = mask.GetAddressBytes();
            if (maskBytes.Length != aBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < aBytes.Length; i++)
            {
                if ((aBytes[i] & maskBytes[i]) != (bBytes[i] & maskBytes[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
