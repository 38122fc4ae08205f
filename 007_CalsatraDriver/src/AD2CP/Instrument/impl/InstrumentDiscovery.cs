// Calsatra.Driver.AD2CP.Network/Instrument/impl/InstrumentDiscovery.cs

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Calsatra.Driver.AD2CP.SECLocator;

namespace Calsatra.Driver.AD2CP.Instrument.impl
{
    /// <summary>
    /// Finds the instruments on the local networks through the SEC locator (UDP multicast 225.78.84.75:20043
    /// from every non-loopback interface).
    /// </summary>
    public class InstrumentDiscovery : IInstrumentDiscovery
    {
        public List<IInstrumentToken> Discover()
        {
            // A predicate that accepts every token.
            return Discover(x => true);
        }

        public List<IInstrumentToken> Discover(Predicate<IInstrumentToken> match)
        {
            // A new locator per call; .Result blocks the calling thread until the search ends and
            // wraps any failure in an AggregateException.
            var locationTokens = new global::Calsatra.Driver.AD2CP.SECLocator.SECLocator().LocateAsync().Result;
            // Tokens are converted before filtering, so the predicate sees the complete
            // InstrumentToken.
            return locationTokens.Select(ToInstrumentToken).Where(x => match(x)).ToList();
        }

        private static IInstrumentToken ToInstrumentToken(SECLocationToken locationToken)
        {
            var packet = locationToken.Config;
            int fwMajor;
            // The parse result is ignored: a firmware string that is not an integer leaves fwMajor
            // at 0, so with minor version 5 the token gets version 0.5.
            int.TryParse(packet.BBPFirmwareVersion, out fwMajor);

            // Any nonzero PasswordProtected byte counts as protected.
            return new InstrumentToken
            {
                IpAddress = locationToken.IpAddress,
                Netmask = new IPAddress(packet.Netmask),
                MacAddress = packet.MacAddress,
                SN = packet.BBPSerialNo,
                NickName = packet.Name,
                Name = packet.BBPName,
                Frequency = packet.Frequency,
                FirmwareVersion = new Version(fwMajor, packet.BBPFirmwareMinorVersion),
                PasswordProtected = packet.PasswordProtected != 0
            };
        }
    }
}
