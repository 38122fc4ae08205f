using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Echosounder configuration
    /// 
    /// </summary>
    [CommandDefinition("ECHO", CommandSyntaxType.Prefix)]
    [FwVersion("2203.3,3043.0,7016.0")]
    [Serializable]
    public class EchoSounderConfig
    {
        /// <summary>
        /// Number of cells
        /// </summary>
        [CommandParameter("NC")]
        [Description("Echo sounder mode - Number of cells")]
        public ushort NCells { get; set; }

        /// <summary>
        /// Cell size
        /// </summary>
        [CommandParameter("BINSIZE")]
        [Unit("m")]
        [Description("Echo sounder mode - Cell size")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float CellSize { get; set; }

        /// <summary>
        /// Blanking distance
        /// </summary>
        [CommandParameter("BD")]
        [Unit("m")]
        [Description("Echo sounder mode - Blanking distance")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float BlankingDistance { get; set; }

        /// <summary>
        /// Data format  format: XXXX – 4 digits filling with zeros, 11011100, th echo profile data is a 16-bit value
        /// </summary>
        [CommandParameter("DF")]
        [Description("Echo sounder mode - Data format")]
        public ushort DataFormat { get; set; }

        /// <summary>
        /// Frequency 1
        /// </summary>
        [CommandParameter("FREQ1")]
        [Unit("kHz")]
        [Description("F1 - Frequency")]
        public ushort Frequency1 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins
        /// </summary>
        [CommandParameter("NBINF1")]
        [Description("F1 - Frequency bins")]
        public ushort NBinFreq1 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT1")]
        [Description("F1 - Transmit length")]
        public float XmitFreq1 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL1")]
        [Description("F1 - Power level")]
        public float PowerLevelFreq1 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP1")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        [Description("F1 - Pulse compression")]
        public bool PulseCompFreq1 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH1")]
        [FwVersion("2206.5,7019.0")]
        [Description("F1 - Channel beam selection")]
        public ushort ChannelBeamSelFreq1 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW1")]
        [FwVersion("2206.5,3043.0,7019.0")]
        [Description("F1 - Raw echo data recording interval")]
        public ushort RawRecordingFreq1 { get; set; }

        /// <summary>
        /// Frequency 2
        /// </summary>
        [CommandParameter("FREQ2")]
        [Unit("kHz")]
        [Description("F2 - Frequency")]
        public ushort Frequency2 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins
        /// </summary>
        [CommandParameter("NBINF2")]
        [Description("F2 - Frequency bins")]
        public ushort NBinFreq2 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT2")]
        [Description("F2 - Transmit length")]
        public float XmitFreq2 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL2")]
        [Description("F2 - Power level")]
        public float PowerLevelFreq2 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP2")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        [Description("F2 - Pulse compression")]
        public bool PulseCompFreq2 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH2")]
        [FwVersion("2206.5,7019.0")]
        [Description("F2 - Channel beam selection")]
        public ushort ChannelBeamSelFreq2 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW2")]
        [FwVersion("2206.5,3043.0,7019.0")]
        [Description("F2 - Raw echo data recording interval")]
        public ushort RawRecordingFreq2 { get; set; }

        /// <summary>
        /// Frequency 3
        /// </summary>
        [CommandParameter("FREQ3")]
        [Unit("kHz")]
        [Description("F3 - Frequency")]
        public ushort Frequency3 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins.
        /// </summary>
        [CommandParameter("NBINF3")]
        [Description("F3 - Frequency bins")]
        public ushort NBinFreq3 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT3")]
        [Description("F3 - Transmit length")]
        public float XmitFreq3 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL3")]
        [Description("F3 - Power level")]
        public float PowerLevelFreq3 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP3")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        [Description("F3 - Pulse compression")]
        public bool PulseCompFreq3 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH3")]
        [FwVersion("2206.5,7019.0")]
        [Description("F3 - Channel beam selection")]
        public ushort ChannelBeamSelFreq3 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW3")]
        [FwVersion("2206.5,3043.0,7019.0")]
        [Description("F3 - Raw echo data recording interval")]
        public ushort RawRecordingFreq3 { get; set; }

        /// <summary>
        /// Number of active frequency channels, from 0 to 3. A channel counts when its FREQn is
        /// nonzero; NBINF, XMIT, PL and the other per-channel settings are not looked at. Like
        /// PulseCompEnabled below, it has no CommandParameter attribute and is always derived from
        /// the FREQn properties.
        /// </summary>
        public int NEchograms
        {
            get
            {
                // Each slot is checked on its own, so gaps are allowed: FREQ1 = 500, FREQ2 = 0,
                // FREQ3 = 1000 gives 2. The count says how many echograms there are, not which
                // slots hold them.
                var e = 0;
                // The frequencies are ushort, so "greater than zero" is the same as "nonzero"; a
                // frequency of 0 kHz is what marks a slot as unused here.
                if (Frequency1 > 0) e++;
                if (Frequency2 > 0) e++;
                if (Frequency3 > 0) e++;
                // With all three frequencies at 0 the result is 0, not an exception.
                return e;
            }
        }

        /// <summary>
        /// True when pulse compression is on for any channel; it does not say which one.
        /// </summary>
        public bool PulseCompEnabled
        {
            // Each PULSECOMPn flag is read without checking its FREQn, so a flag left set on a
            // slot whose frequency is 0 still makes this true. The flags carry their own FwVersion
            // attributes; a flag that is never set keeps the bool default of false.
            get { return PulseCompFreq1 || PulseCompFreq2 || PulseCompFreq3; }
        }
    }

    /// <summary>
    /// Echosounder configuration limits
    /// </summary>
    [CommandDefinition("ECHOLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2203.3,3043.0,7016.0,8000.0")]
    public class EchoSounderConfigLimits
    {
        /// <summary>
        /// Number of cells
        /// </summary>
        [CommandParameter("NC")]
        public string NCells { get; set; }

        /// <summary>
        /// Cell size
        /// </summary>
        [CommandParameter("BINSIZE")]
        public string CellSize { get; set; }

        /// <summary>
        /// Blanking distance
        /// </summary>
        [CommandParameter("BD")]
        public string BlankingDistance { get; set; }

        /// <summary>
        /// Data format  format: XXXX – 4 digits filling with zeros, 11011100, th echo profile data is a 16-bit value
        /// </summary>
        [CommandParameter("DF")]
        public string DataFormat { get; set; }

        /// <summary>
        /// Frequency 1
        /// </summary>
        [CommandParameter("FREQ1")]
        public string Frequency1 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins
        /// </summary>
        [CommandParameter("NBINF1")]
        public string NBinFreq1 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT1")]
        public string XmitFreq1 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL1")]
        public string PowerLevelFreq1 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP1")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        public string PulseCompFreq1 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH1")]
        [FwVersion("2206.4,7019.0")]
        public string ChannelBeamSelFreq1 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW1")]
        [FwVersion("2206.4,7019.0")]
        public string RawRecordingFreq1 { get; set; }

        /// <summary>
        /// Frequency 2
        /// </summary>
        [CommandParameter("FREQ2")]
        public string Frequency2 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins
        /// </summary>
        [CommandParameter("NBINF2")]
        public string NBinFreq2 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT2")]
        public string XmitFreq2 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL2")]
        public string PowerLevelFreq2 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP2")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        public string PulseCompFreq2 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH2")]
        [FwVersion("2206.4,7019.0")]
        public string ChannelBeamSelFreq2 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW2")]
        [FwVersion("2206.4,7019.0")]
        public string RawRecordingFreq2 { get; set; }

        /// <summary>
        /// Frequency 3
        /// </summary>
        [CommandParameter("FREQ3")]
        public string Frequency3 { get; set; }

        /// <summary>
        /// Number of frequency bins, 5-1000 bins.
        /// </summary>
        [CommandParameter("NBINF3")]
        public string NBinFreq3 { get; set; }

        /// <summary>
        /// Transmit length
        /// </summary>
        [CommandParameter("XMIT3")]
        public string XmitFreq3 { get; set; }

        /// <summary>
        /// Power level 0-10 (corresponds to -9.1 - 0.0 dB)
        /// </summary>
        [CommandParameter("PL3")]
        public string PowerLevelFreq3 { get; set; }

        /// <summary>
        /// Pulse compression (AD2CP firmware v2203.10 or above)
        /// </summary>
        [CommandParameter("PULSECOMP3")]
        [FwVersion("2203.10,3043.0,7017.2,8000.0")]
        public string PulseCompFreq3 { get; set; }

        /// <summary>
        /// Channel and beam selection (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("CH3")]
        [FwVersion("2206.4,7019.0")]
        public string ChannelBeamSelFreq3 { get; set; }

        /// <summary>
        /// Raw echo data recording interval (AD2CP firmware v2206.5 or above)
        /// </summary>
        [CommandParameter("RAW3")]
        [FwVersion("2206.4,7019.0")]
        public string RawRecordingFreq3 { get; set; }
    }
}
