using System;
using Calsatra.DataModels.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd
{
    public class PdTimeSerializer
    {
        /// <summary>
        /// Returns the timestamp of a chunk given its id and its start offset, or null for ids with
        /// no known time position. Unknown ids never throw.
        /// </summary>
        public static DateTime? DeserializeTime(byte chunkId, byte[] chunkData, int offset)
        {
            int timeoff = -1;   // Not found

            switch ((PdDataTypes)chunkId)
            {
                // the commented-out ids are not known in this tree (PdDataTypes has no value for them)
//                case PdDataTypes.VectrinoProfileSeconds:
//                case PdDataTypes.VectrinoProfileDual:
//                case PdDataTypes.VectrinoProfileSingle:
//                    timeoff = -1;
//                    break;

                case PdDataTypes.EnhancedProfileHR:
                // For both enhanced profile types, the clock sits 4 bytes after the chunk start.
                case PdDataTypes.EnhancedProfileStandard:
//                case PdDataTypes.EnhancedReverseFlowStandard:
//                case PdDataTypes.EnhancedReverseFlowHR:
//                case PdDataTypes.EnhancedBeamVelocityStandard:
//                case PdDataTypes.EnhancedBeamVelocityHR:
//                case PdDataTypes.EnhancedProfileSeconds:
                    timeoff = 4;
                    break;

//                case PdDataTypes.EnhancedWaterTemperature:
//                    timeoff = -1;
//                    break;

//                case PdDataTypes.EnhancedNoise:
//                    timeoff = 4;
//                    break;

//                case PdDataTypes.EnhancedSpectrum:
//                    timeoff = -1;
//                    break;

//                case PdDataTypes.AWACSlantFourBeamData:
//                case PdDataTypes.AWACSlantFourBeamDataGIU:
//                    timeoff = 4;
//                    break;

                default:
                    timeoff = -1;
                    break;
            }

            // The result can still be null if PdTools cannot read a valid clock at that position.
            if (timeoff != -1)
                return PdTools.ClockToDateTime(chunkData, offset + timeoff);

            return null;
        }

        
    }
}
