/*
 * Pairs a sender identity with its identity packet. IpAddress builds a new IPAddress from the
 * packet's raw field on each read, and ToString returns the name.
 */
using System.Net;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class SECLocationToken
    {
        public SECIdentityPacket Config { get; set; }
        public uint Id { get; set; }

        public IPAddress IpAddress => new IPAddress(Config.IpAddress);

        public string Name => Config.Name;

        public SECLocationToken(uint id, SECIdentityPacket identify)
        {
            Id = id;
            Config = identify;
        }

        public override string ToString()
        {
            return Config.Name;
        }
    }
}
