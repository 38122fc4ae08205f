using System;

namespace Calsatra.Core.Data.Models
{
    [Flags]
    public enum InstrumentErrorTypes
    {
        DataRetrievalFIFOError = 0x00000001,
        DataRetrievalOverflowError = 0x00000002,
        DataRetrievalUnderrunError = 0x00000004,
        DataRetrievalSamplesMissing = 0x00000008,

        MeasurementNotFinished = 0x00000010,
        SensorReadFailure = 0x00000020,

        TagErrorBeamInPhase0 = 0x00000100,
        TagErrorBeamQuadPhase0 = 0x00000200,

        TagErrorBeamInPhase1 = 0x00000400,
        TagErrorBeamQuadPhase1 = 0x00000800,

        TagErrorBeamInPhase2 = 0x00001000,
        TagErrorBeamQuadPhase2 = 0x00002000,

        TagErrorBeamInPhase3 = 0x00004000,
        TagErrorBeamQuadPhase3 = 0x00008000
    }
}
