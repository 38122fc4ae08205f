/*
 * Maps the RECSTAT reply to sector and cluster sizes, free and total cluster counts and volume
 * size, all Int64 so that values above 2^31 − 1 fit.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("RECSTAT", CommandSyntaxType.Prefix)]
    public class RecorderState
    {
        [CommandParameter("SS")]
        public Int64 SectorSize { get; set; }
        [CommandParameter("CS")]
        public Int64 ClusterSize { get; set; }
        [CommandParameter("FC")]
        public Int64 FreeClusters { get; set; }
        [CommandParameter("TC")]
        public Int64 TotalClusters { get; set; }
        [CommandParameter("VS")]
        public Int64 VolumeSize { get; set; }
    }
}
