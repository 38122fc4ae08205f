/*
 * Hands out a VirtualInstrument through IInstrumentToken. It either builds a new instrument from a
 * config, as discovery does, or wraps an existing one passed in by GetToken. Identity properties
 * read through to the instrument's hardware info, and the setters accept values and drop them.
 */
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.SECLocator;
using System;
using System.Net;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    public class VirualInstrumentToken : IInstrumentToken
    {
        /// <summary>
        /// Parsed into an IPAddress when the instrument is built and again on each IpAddress read.
        /// </summary>
        public static readonly string VirtualIP = "0.0.0.0";
        public VirtualInstrument vInstrument;
        private string nickName = "Virtual instrument";

        public VirualInstrumentToken(VirtualInstrumentConfig config)
        {
            vInstrument = new VirtualInstrument(IPAddress.Parse(VirtualIP), config);
        }

        public VirualInstrumentToken(VirtualInstrument vInstrument)
        {
            this.vInstrument = vInstrument;
        }

        public string Name { get => "Signature series"; set { } }

        public IInstrument Connect()
        {
            // Marks the instrument connected and returns the same instance that GetInstrument
            // gives.
            vInstrument.Connect(false, true);
            return vInstrument;
        }

        public string SN { get => vInstrument.Configuration.BBPInfo.Id.SerialNumber.ToString(); set { } }

        public IInstrument GetInstrument()
        {
            return vInstrument;
        }

        public byte[] MacAddress { get => throw new NotImplementedException(); set { } }

        public IPAddress IpAddress { get => IPAddress.Parse(VirtualIP); set { } }

        public IPAddress Netmask { get => throw new NotImplementedException(); set { } }

        /// <summary>
        /// A fixed text, separate from the HostName that SetNickName changes on the instrument.
        /// </summary>
        public string NickName { get => nickName; set { } }

        public int Frequency { get => vInstrument.BBPInfo.Sensors.Frequency; set { } }


        public bool PasswordProtected { get; set; }

        public SECLocationToken BaseToken { 
            get => throw new NotImplementedException(); 
            set => throw new NotImplementedException(); 
        }

        public Version FirmwareVersion { 
            // Example: FWVersion 4123 with FWVersionMinor 2 gives version 4123.2.
            get => new Version(vInstrument.BBPInfo.Hardware.FWVersion, vInstrument.BBPInfo.Hardware.FWVersionMinor); 
            set { } 
        }
    }
}
