/*
 * [Flags] error bit field in four ranges. Bits 0–3 are data retrieval errors and bits 4–5 are
 * measurement and sensor-read faults. Bits 8–15 are tag errors in in-phase and quadrature pairs,
 * and bits 16–25 are sensor failures. Bits 6–7 have no member. Any combination is a plain OR, for
 * example CompassFail | TiltSensorFail = 0x000C0000.
 */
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

        /// <summary>
        /// Beam k uses bit 8+2k for in-phase and bit 9+2k for quadrature, so beam 2 maps to 0x1000
        /// and 0x2000.
        /// </summary>
        TagErrorBeamInPhase0 = 0x00000100,
        TagErrorBeamQuadPhase0 = 0x00000200,

        TagErrorBeamInPhase1 = 0x00000400,
        TagErrorBeamQuadPhase1 = 0x00000800,

        TagErrorBeamInPhase2 = 0x00001000,
        TagErrorBeamQuadPhase2 = 0x00002000,

        TagErrorBeamInPhase3 = 0x00004000,
        TagErrorBeamQuadPhase3 = 0x00008000,

        // Sensor failures the Paradopp (Pd) part reads (InstrumentConfigurationExtension.GetPdErrors); the sources
        // give no bit for them, so they take the unused upper bits.
        BadPressureSensorData = 0x00010000,
        TagBit = 0x00020000,
        CompassFail = 0x00040000,
        TiltSensorFail = 0x00080000,
        MotionFail = 0x00100000,
        TemperatureSensorFail = 0x00200000,
        AdcTempSensorFail = 0x00400000,
        MainTemperatureSensorFail = 0x00800000,
        PressureSensorFail = 0x01000000,
        PressureAdcTempSensorFail = 0x02000000
    }
}
