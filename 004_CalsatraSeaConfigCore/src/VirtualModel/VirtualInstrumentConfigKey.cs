/*
 * Identifies a virtual-instrument config by its frequency and bottom-track flag, with value
 * equality so two keys with the same fields compare equal and can share a dictionary slot.
 */
using System;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    /// <summary>Which virtual-instrument config file (vConfig_&lt;Frequency&gt;[_BT]) a config came from.</summary>
    public struct VirtualInstrumentConfigKey : IEquatable<VirtualInstrumentConfigKey>
    {
        public int Frequency { get; set; }

        public bool BottomTrack { get; set; }

        public bool Equals(VirtualInstrumentConfigKey other)
        {
            return Frequency == other.Frequency && BottomTrack == other.BottomTrack;
        }

        public override bool Equals(object obj)
        {
            return obj is VirtualInstrumentConfigKey && Equals((VirtualInstrumentConfigKey)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 spreads frequencies apart before the flag's hash is mixed in, and
            // equal keys give equal hashes because both fields feed it.
            return (Frequency * 397) ^ BottomTrack.GetHashCode();
        }
    }
}
