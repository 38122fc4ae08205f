/*
 * Declares message command codes, a two-value result, and a driver that reads or writes the
 * network configuration of a device chosen by MAC address.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    public enum MessageCommand : ushort
    {
        /// <summary>
        /// Error is 0xFF, apart from the sequential 0x0000 to 0x0005 codes of the other commands.
        /// </summary>
        Error = 0xFF,
        SetOK = 0x0000,
        GetIdentities = 0x0001,
        IdentitiesResponse = 0x0002,
        GetIPConfig = 0x0003,
        GetIPResponse = 0x0004,
        SetIPConfig = 0x0005,
    }
    public enum Result : int
    {
        /// <summary>
        /// Error is 0, the default int value, so an unset Result reads as Error.
        /// </summary>
        Error = 0,
        OK = 1
    }
    public interface ISECNetworkDriver
    {
        NetworkConfiguration GetNetworkConfiguration(byte[] macAddress);
        void SetNetworkConfiguration(byte[] macAddress, NetworkConfiguration ntConfig);
    }
}
