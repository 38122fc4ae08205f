/*
 * Identifies an instrument by type, head frequency, deep-water and LADCP flags and firmware
 * version, with value equality and a matching hash. BuildFrom derives every field from an AD2CP
 * configuration, using GetType to map the instrument name to an InstrumentType. GetName gives a
 * short display name.
 */
using System;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Newtonsoft.Json;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser.Command;

namespace Calsatra.SeaConfig.Core
{
    public class InstrumentId : IEquatable<InstrumentId>
    {
        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public InstrumentType InstrumentType { get; set; }
        public int HeadFrequency { get; set; }
        public bool IsDeepWater { get; set; }
        public bool IsLADCP { get; set; }
        /// <summary>
        /// Serialized as a version string.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version FWVersion { get; set; }
        public bool Equals(InstrumentId other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // All five fields must match; FWVersion uses Version's value equality, so two separate
            // 1.2 instances are equal.
            return InstrumentType == other.InstrumentType && HeadFrequency == other.HeadFrequency
                     && IsDeepWater == other.IsDeepWater && IsLADCP == other.IsLADCP && FWVersion == other.FWVersion;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check, so an instance of a derived type never equals a plain
            // InstrumentId.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((InstrumentId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = InstrumentType.GetHashCode();
                hashCode = (hashCode * 397) ^ HeadFrequency.GetHashCode();
                hashCode = (hashCode ^ IsDeepWater.GetHashCode());
                hashCode = (hashCode ^ IsLADCP.GetHashCode());
                hashCode = (hashCode ^ FWVersion.GetHashCode());
                return hashCode;
            }
        }
        /// <summary>
        /// LADCP takes precedence: an id with both flags gets only "-LADCP".
        /// </summary>
        public static string GetName(InstrumentId instrumentId)
        {
            var name = instrumentId.InstrumentType.ToString();

            if (instrumentId.IsLADCP)
            {
                name += "-LADCP";
            }
            else if (instrumentId.IsDeepWater)
            {
                name += "-DW";
            }

            return name;
        }

        /// <summary>
        /// Returns the first enum member in value order whose name occurs in the instrument name.
        /// With no match, Array.Find returns the enum's zero value.
        /// </summary>
        public static InstrumentType GetType(string instrumentName)
        {
            var type = Array.Find(((InstrumentType[])Enum.GetValues(typeof(InstrumentType))), s => instrumentName.Contains(s.ToString()));
            return type;
        }



        public static InstrumentId BuildFrom(AD2CPConfiguration ad2cpConfiguration)
        {
            var fwVersion = new Version(ad2cpConfiguration.BBPInfo.Hardware.FWVersion, ad2cpConfiguration.BBPInfo.Hardware.FWVersionMinor);
            // Names are upper-cased, so the checks ignore case. An LADCP instrument is always
            // marked deep water as well.
            bool isLADCP = ad2cpConfiguration.BBPInfo.Id.InstrumentName.ToUpper().Contains("LADCP") || Helper.IsBottomtrackFirmwareVersion(fwVersion);
            bool isDW = ad2cpConfiguration.BBPInfo.Id.InstrumentName.ToUpper().Contains("DW") || isLADCP;

            return new InstrumentId
            {
                InstrumentType = GetType(ad2cpConfiguration.BBPInfo.Id.InstrumentName),
                HeadFrequency = ad2cpConfiguration.BBPInfo.Sensors.Frequency,
                IsDeepWater = isDW || isLADCP,
                IsLADCP = isLADCP,
                FWVersion = new Version(ad2cpConfiguration.BBPInfo.Hardware.FWVersion, ad2cpConfiguration.BBPInfo.Hardware.FWVersionMinor)
            };
        }
    }
}
