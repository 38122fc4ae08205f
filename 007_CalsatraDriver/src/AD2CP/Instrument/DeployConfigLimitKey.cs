using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Frequency, bandwidth and multiplexor combination the deployment limits were read for.
    /// </summary>
    public class DeployConfigLimitKey
    {
        /// <summary>
        /// There is no Equals or GetHashCode override, so two keys with the same three values are
        /// unequal and act as separate dictionary keys.
        /// </summary>
        public int Frequency { get; set; }

        public Bandwidth Bandwidth { get; set; }

        public bool Multiplexor { get; set; }
    }
}
