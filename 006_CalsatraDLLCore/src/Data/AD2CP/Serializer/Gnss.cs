/*
 * Fills a GnssData object from a version 1 GNSS block by viewing the pinned bytes as GnssStructV1,
 * checking the version and scaling the raw integer fields to floats. Heading, pitch and roll are
 * written only when their enabled-data flags are set.
 */
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class Gnss
    {
        [Obsolete("This Method is Deprecated use DeSerializeV1(DataBlock block)")]
        public static GnssData DeSerializeV1(this GnssData gnss, DataBlockType type, byte[] data)
        {
            return gnss.DeSerializeV1(new DataBlock(type, data));
        }

        public static GnssData DeSerializeV1(this GnssData gnss, DataBlock block)
        {
            if (gnss == null)
            {
                gnss = new GnssData();
            }

            // Set before the version check, so a caller's object gets RawData replaced even when
            // InvalidVersionException is thrown.
            gnss.RawData = block;

            using (var pinnedBlock = block.PinBlock())
            {
                var gnssData = pinnedBlock.As<GnssStructV1>();

                if (gnssData.version != 1) { throw new InvalidVersionException(); }

                var enabledData = (EnabledGnssDataTypes)gnssData.enabledData;

                gnss.Timestamp = ConvertHelper.GetDateTime(gnssData, DateTimeKind.Unspecified);
                // With a flag clear the property is left untouched, so a reused GnssData keeps its
                // earlier value.
                if (enabledData.HasFlag(EnabledGnssDataTypes.Compass))
                {
                    gnss.Heading = gnssData.heading * 0.01f;
                }

                if (enabledData.HasFlag(EnabledGnssDataTypes.Accelerometer))
                {
                    gnss.Pitch = gnssData.pitch * 0.01f;
                    gnss.Roll = gnssData.roll * 0.01f;
                }
                gnss.IsValid = true;
                // Fixed-point scaling: a raw latitude of 123456789 becomes about 12.34568 after
                // float rounding, and a raw height of 15000 becomes 15.0.
                gnss.Latitude = gnssData.lat * 0.0000001f;
                gnss.Longitude = gnssData.lon * 0.0000001f;
                gnss.Height = gnssData.height * 0.001f;
            }

            return gnss;
        }
    }
}
