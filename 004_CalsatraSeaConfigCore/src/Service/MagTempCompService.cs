/*
 * Newtonsoft.Json model for a file whose Records list holds one entry per record, each with
 * coefficient arrays and a nested fit-quality object; nothing here checks array lengths or value
 * ranges.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calsatra.SeaConfig.Core.Service
{
    public class MagTempCompEntry
    {
        public string InstrumentSerialNumber { get; set; }

        public string SensorBoardId { get; set; }

        public string CardType { get; set; }

        public string SourceDataset { get; set; }

        /// <summary>
        /// Read from the JSON key block_index, while properties without an attribute match their
        /// own names.
        /// </summary>
        [JsonProperty("block_index")]
        public int BlockIndex { get; set; }

        public int N { get; set; }

        public double Tmin { get; set; }
        public double Tmax { get; set; }

        public double[] Px { get; set; }
        public double[] Py { get; set; }
        public double[] Pz { get; set; }

        public MagTempCompFitQuality FitQuality { get; set; }
    }

    public class MagTempCompFitQuality
    {
        /// <summary>
        /// Both keys keep their underscored JSON spelling.
        /// </summary>
        [JsonProperty("RMSE_raw_xyz")]
        public double RmseRawXyz { get; set; }

        [JsonProperty("RMSE_centered_Atc_xyz")]
        public double RmseCenteredAtcXyz { get; set; }
    }

    internal class MagTempCompFile
    {
        public List<MagTempCompEntry> Records { get; set; }
    }
}
