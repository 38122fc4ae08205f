/*
 * Locates the clock inside a raw chunk from its type byte and decodes it to a DateTime. It returns
 * null for chunk types that have no clock position here. The timed types keep the clock 4 bytes
 * past offset, which is the chunk's start within chunkData, just after the tag, type and size
 * fields.
 */
using System;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public class PdTimeSerializer
    {
        public static DateTime? DeserializeTime(byte chunkId, byte[] chunkData, int offset)
        {
            // -1 marks a type with no timestamp. Configuration chunks, wave samples and unknown
            // ids all stay at -1 and yield null.
            int rel = -1;

            switch ((PdDataTypes)chunkId)
            {
                case PdDataTypes.UserConfig: rel = -1; break;
                case PdDataTypes.HeadConfig: rel = -1; break;
                case PdDataTypes.HardwareConfig: rel = -1; break;


                case PdDataTypes.AWACProfile: rel = 4; break;


                case PdDataTypes.AQPProfiler_3Beams: rel = 4; break;
                case PdDataTypes.AQPProfiler_2Beams: rel = 4; break;
                case PdDataTypes.AQPProfiler_1Beams: rel = 4; break;
                case PdDataTypes.Ad2cpAvg_4Beams: rel = 4; break;
                case PdDataTypes.Ad2cpAvg_DF7: rel = 4; break;

                case PdDataTypes.HRProfileData: rel = 4; break;
                case PdDataTypes.Continental_3Beams: rel = 4; break;

                case PdDataTypes.WaveHeader: rel = 4; break;
                case PdDataTypes.WaveSample: rel = -1; break;
                case PdDataTypes.WaveSampleSUV: rel = -1; break;
                case PdDataTypes.WaveEstimates: rel = 4; break;
                case PdDataTypes.WaveBandEstimates: rel = 4; break;
                case PdDataTypes.WaveSpectrum: rel = 4; break;
                case PdDataTypes.WaveFourierCoef: rel = 4; break;

                case PdDataTypes.CalsatraVariant: rel = 4; break;

                default: rel = -1; break;
            }
            if (rel != -1) {
                // For example, for an AWACProfile chunk starting at offset 100 the clock is read
                // from byte 104. A null result from ClockToDateTime is returned unchanged.
                return Calsatra.Core.Common.PdTools.ClockToDateTime(chunkData, rel + offset);
            }
            return null;
        }
    }
}
