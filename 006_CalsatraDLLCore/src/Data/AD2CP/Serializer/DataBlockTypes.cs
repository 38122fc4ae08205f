/*
 * Catalogues the known block kinds as DataBlockType values, each a main family plus a numeric
 * subtype and version, so callers can compare an incoming block's type against a named value. The
 * same subtype numbers recur across the Ad2cp, Eco, Lcadcp and Awac families, so the main type is
 * what tells them apart. IsAd2cpB64String is the one piece of logic: an extension that recognises
 * a whole range of Ad2cp subtypes as the base64 string kind rather than one exact value.
 */
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class DataBlockTypes
    {
        /// <summary>
        /// Placeholders with zero subtype and version; only the main type distinguishes them from
        /// real data kinds.
        /// </summary>
        public static DataBlockType Unknown = new DataBlockType(MainType.Unknown, 0, 0);
        public static DataBlockType Handwritten = new DataBlockType(MainType.Handwritten, 0, 0);

        /// <summary>
        /// Matches any Ad2cp type whose subtype shares the upper bits of Ad2cpB64String's 176
        /// (0xB0), so subtypes 0xB0 through 0xBF all qualify; for example 0xB3 &amp; 0xFFF0 gives
        /// 0xB0 and matches, while the plain string subtype 160 (0xA0) does not. Lcadcp and Awac
        /// base64 strings fail the main type test.
        /// </summary>
        public static bool IsAd2cpB64String(this DataBlockType type)
        {
            // The version test reads Ad2cpB64String at call time; because that field is declared
            // with version 0, the second clause holds and any version of a matching subtype is
            // accepted.
            return (type.MainType == MainType.Ad2cpType && (type.SubType & 0xFFF0) == (Ad2cpB64String.SubType) && (type.Version == Ad2cpB64String.Version || Ad2cpB64String.Version == 0));
        }

        #region Ad2cp data types

        /// <summary>
        /// Arguments are main type, subtype, then version; a subtype can appear more than once with
        /// different versions, as 0x17 does for bottom track versions 1 and 9.
        /// </summary>
        public static DataBlockType Ad2cpBurstV3 = new DataBlockType(MainType.Ad2cpType, 0x15, 0x3);
        public static DataBlockType Ad2cpAverageV3 = new DataBlockType(MainType.Ad2cpType, 0x16, 0x3);
        public static DataBlockType Ad2cpBottomTrackV1 = new DataBlockType(MainType.Ad2cpType, 0x17, 0x1);
        public static DataBlockType Ad2cpBottomTrackV9 = new DataBlockType(MainType.Ad2cpType, 0x17, 0x9);
        public static DataBlockType Ad2cpInterleavedBeam5BurstV3 = new DataBlockType(MainType.Ad2cpType, 0x18, 0x3);
        public static DataBlockType Ad2cpInterleavedBeam5AverageV3 = new DataBlockType(MainType.Ad2cpType, 0x19, 0x3);
        /// <summary>
        /// Spectrum, string and base64 string use decimal subtypes (32 = 0x20, 160 = 0xA0, 176 =
        /// 0xB0) and version 0.
        /// </summary>
        public static DataBlockType Ad2cpSpectrum = new DataBlockType(MainType.Ad2cpType, 32, 0);
        public static DataBlockType Ad2cpBurstAltimeterRaw = new DataBlockType(MainType.Ad2cpType, 0x1A, 0x3);
        public static DataBlockType Ad2cpDvlBottomTrackV1 = new DataBlockType(MainType.Ad2cpType, 0x1B, 0x1);
        public static DataBlockType Ad2cpEchoSounderV3 = new DataBlockType(MainType.Ad2cpType, 0x1C, 0x3);
        public static DataBlockType Ad2cpDvlWaterTrackV1 = new DataBlockType(MainType.Ad2cpType, 0x1D, 0x1);
        public static DataBlockType Ad2cpAltimeterV3 = new DataBlockType(MainType.Ad2cpType, 0x1E, 0x3);
        public static DataBlockType Ad2cpAverageAltimeterRaw = new DataBlockType(MainType.Ad2cpType, 0x1F, 0x3);
        public static DataBlockType Ad2cpString = new DataBlockType(MainType.Ad2cpType, 160, 0);
        public static DataBlockType Ad2cpEchoSounderRaw = new DataBlockType(MainType.Ad2cpType, 0x23, 0x1);
        public static DataBlockType Ad2cpEchoSounderRawTx = new DataBlockType(MainType.Ad2cpType, 0x24, 0x1);
        public static DataBlockType Ad2cpWave = new DataBlockType(MainType.Ad2cpType, 0x30, 0x1);
        public static DataBlockType Ad2cpNavigation = new DataBlockType(MainType.Ad2cpType, 0x40, 0x1);
        public static DataBlockType Ad2cpGnss = new DataBlockType(MainType.Ad2cpType, 0x41, 0x1);
        public static DataBlockType Ad2cpAutoBurstV3 = new DataBlockType(MainType.Ad2cpType, 0x55, 0x3);
        public static DataBlockType Ad2cpAutoAverageV3 = new DataBlockType(MainType.Ad2cpType, 0x56, 0x3);
        public static DataBlockType Ad2cpB64String = new DataBlockType(MainType.Ad2cpType, 176, 0);

        #endregion Ad2cp data types

        #region Eco Data Types

        /// <summary>
        /// Eco types reuse the Ad2cp subtype numbers, for example 0x15 and 0x40, so equality must
        /// include the main type.
        /// </summary>
        public static DataBlockType EcoBurstV3 = new DataBlockType(MainType.EcoType, 0x15, 0x3);
        public static DataBlockType EcoAverageV3 = new DataBlockType(MainType.EcoType, 0x16, 0x3);
        public static DataBlockType EcoAutoBurstV5 = new DataBlockType(MainType.EcoType, 0x55, 0x5);
        public static DataBlockType EcoAutoAverageV5 = new DataBlockType(MainType.EcoType, 0x56, 0x5);
        public static DataBlockType EcoNavigation = new DataBlockType(MainType.EcoType, 0x40, 0x1);
        public static DataBlockType EcoGnss = new DataBlockType(MainType.EcoType, 0x41, 0x1);
        public static DataBlockType EcoString = new DataBlockType(MainType.EcoType, 160, 0);

        #endregion Eco Data Types

        #region Lcadcp Data Types

        public static DataBlockType LcadcpBurstV3 = new DataBlockType(MainType.LcadcpType, 0x15, 0x3);
        public static DataBlockType LcadcpAverageV3 = new DataBlockType(MainType.LcadcpType, 0x16, 0x3);
        /// <summary>
        /// Subtype 38 is 0x26, the same value AwacAverageV7 writes in hex; its version field is 0
        /// despite the V7 suffix.
        /// </summary>
        public static DataBlockType LcadcpAverageV7 = new DataBlockType(MainType.LcadcpType, 38, 0x0);
        public static DataBlockType LcadcpWave = new DataBlockType(MainType.LcadcpType, 0x30, 0x1);
        public static DataBlockType LcadcpString = new DataBlockType(MainType.LcadcpType, 160, 0);
        public static DataBlockType LcadcpB64String = new DataBlockType(MainType.LcadcpType, 176, 0);

        #endregion Lcadcp Data Types
        #region Awac Data Types

        public static DataBlockType AwacBurstV3 = new DataBlockType(MainType.AwacType, 0x15, 0x3);
        public static DataBlockType AwacAverageV3 = new DataBlockType(MainType.AwacType, 0x16, 0x3);
        public static DataBlockType AwacAverageV7 = new DataBlockType(MainType.AwacType, 0x26, 0x0);
        public static DataBlockType AwacWave = new DataBlockType(MainType.AwacType, 0x30, 0x1);
        public static DataBlockType AwacString = new DataBlockType(MainType.AwacType, 160, 0);
        public static DataBlockType AwacB64String = new DataBlockType(MainType.AwacType, 176, 0);

        #endregion Awac Data Types
    }
}
