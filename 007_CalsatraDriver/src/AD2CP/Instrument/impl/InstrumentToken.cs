// Calsatra.Driver.AD2CP.Network/Instrument/impl/InstrumentToken.cs

using System;
using System.Net;

namespace Calsatra.Driver.AD2CP.Instrument.impl
{
    /// <summary>
    /// A networked instrument, as found by InstrumentDiscovery or made by Instrument.GetToken().
    /// </summary>
    public class InstrumentToken : IInstrumentToken
    {
        public byte[] MacAddress { get; set; }

        public IPAddress IpAddress { get; set; }

        public IPAddress Netmask { get; set; }

        public string SN { get; set; }

        public string NickName { get; set; }

        public string Name { get; set; }

        public int Frequency { get; set; }

        public Version FirmwareVersion { get; set; }

        public bool PasswordProtected { get; set; }

        /// <summary>
        /// Makes a new, unconnected Instrument from the IP address alone; the other token fields
        /// are not passed on, and each call returns a separate object.
        /// </summary>
        public IInstrument GetInstrument()
        {
            return new Instrument(IpAddress);
        }

        public IInstrument Connect()
        {
            // If Connect throws, the exception propagates and no instrument is returned.
            var instrument = GetInstrument();
            instrument.Connect();
            return instrument;
        }

        public override string ToString()
        {
            // Gives "Name SN (IP)", the name, serial number and address separated by spaces.
            return string.Format("{0} {1} ({2})", Name, SN, IpAddress);
        }
    }
}
