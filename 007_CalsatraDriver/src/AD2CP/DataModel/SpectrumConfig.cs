/*
 * Maps the prefix-syntax "SPECTRUM" command onto an enable flag, a Bandwidth-typed selection, and
 * integer and bool settings. The class is marked Serializable.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("SPECTRUM", CommandSyntaxType.Prefix)]
    public class SpectrumConfig
    {
        #region Properties
        [CommandParameter("EN")]
        public bool Enable { get; set; }
        [CommandParameter("BW")]
        public Bandwidth BandwidthSelection { get; set; }
        /// <summary>
        /// Several keys do not match their property names: NFFT fills NCells, NB fills NBeams, and
        /// CH fills ChannelMapping.
        /// </summary>
        [CommandParameter("NFFT")]
        public int NCells { get; set; }
        /// <summary>
        /// DEC is read as a bool, not a count.
        /// </summary>
        [CommandParameter("DEC")]
        public bool Decimation { get; set; }
        [CommandParameter("NB")]
        public int NBeams { get; set; }
        [CommandParameter("CH")]
        public int ChannelMapping { get; set; }
        [CommandParameter("CHFULL")]
        public int FullChannel { get; set; }
        #endregion
    }
}
