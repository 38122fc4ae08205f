
/*
 * Maps the READECHO reply. Each quantity appears three times, suffixed 1 to 3, one per echo
 * sounder frequency, so frequency n uses NRAWSAMPn, NRAWXMITn, SAMPFREQn and RANGESTARTn. The
 * class carries a firmware version list.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("READECHO", CommandSyntaxType.Prefix)]
    [FwVersion("2206.5,3048.0,7019.0")]
    public class EchoSounderInfo
    {
        [CommandParameter("NRAWSAMP1")]
        public int NRawSamplesFreq1 { get; set; }
        [CommandParameter("NRAWSAMP2")]
        public int NRawSamplesFreq2 { get; set; }
        [CommandParameter("NRAWSAMP3")]
        public int NRawSamplesFreq3 { get; set; }

        [CommandParameter("NRAWXMIT1")]
        public int NRawXmitFreq1 { get; set; }
        [CommandParameter("NRAWXMIT2")]
        public int NRawXmitFreq2 { get; set; }
        [CommandParameter("NRAWXMIT3")]
        public int NRawXmitFreq3 { get; set; }

        /// <summary>
        /// Sampling rates and range starts parse as float, while the raw sample and transmit counts
        /// above are int.
        /// </summary>
        [CommandParameter("SAMPFREQ1")]
        public float SampleFreq1 { get; set; }
        [CommandParameter("SAMPFREQ2")]
        public float SampleFreq2 { get; set; }
        [CommandParameter("SAMPFREQ3")]
        public float SampleFreq3 { get; set; }

        [CommandParameter("RANGESTART1")]
        public float RangeStartFreq1 { get; set; }
        [CommandParameter("RANGESTART2")]
        public float RangeStartFreq2 { get; set; }
        [CommandParameter("RANGESTART3")]
        public float RangeStartFreq3 { get; set; }
    }
}
