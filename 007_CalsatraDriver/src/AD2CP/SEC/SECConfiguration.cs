namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// SEC network configuration (Commands.CommandGetNetworkcfg / CommandSetNetworkcfg).
    /// IPv4 values are in IPAddress's integer form: new IPAddress(IPv4Addr).
    /// </summary>
    public class SECConfiguration
    {
        /// <summary>
        /// Little-endian u32 at payload offset 0.
        /// </summary>
        public uint IPv4Addr { get; set; }

        /// <summary>
        /// Little-endian u32 at offset 4, so HostName starts at offset 8.
        /// </summary>
        public uint IPv4Netmask { get; set; }

        /// <summary>
        /// Host name, the instrument's nickname (at most 64 characters).
        /// </summary>
        public string HostName { get; set; } = string.Empty;

        /// <summary>
        /// 1 = the SEC accepts telnet logins, 0 = not.
        /// </summary>
        public byte EnableTelnet { get; set; }
    }
}
