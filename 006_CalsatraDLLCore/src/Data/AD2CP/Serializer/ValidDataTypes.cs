using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    /// <summary>
    /// One bit per field. The bits run in the same order as the ProfileStructV7 fields, from
    /// serialNumber to nominalCorrelation, with dateTime covering year to seconds. Four more bits
    /// follow.
    /// </summary>
    public enum ValidDataTypes : UInt64
    {
        serialNumber = 0x0000000000000001,
        dateTime = 0x0000000000000002,
        microSeconds100 = 0x0000000000000004,
        soundSpeed = 0x0000000000000008,
        temperature = 0x0000000000000010,            // Evt. Temperature sensor
        pressure = 0x0000000000000020,               // Pressure sensor
        absPressure = 0x0000000000000040,            // Evt. Pressure sensor
        heading = 0x0000000000000080,                // Evt. Compass
        pitch = 0x0000000000000100,                  // Evt. Tilt
        roll = 0x0000000000000200,                   // Evt. Tilt
        stdPressure = 0x0000000000000400,            // Pressure sensor
        stdHeading = 0x0000000000000800,             // Evt. Compass
        stdPitch = 0x0000000000001000,               // Evt. Tilt
        stdRoll = 0x0000000000002000,                // Evt. Tilt
        nBeams = 0x0000000000004000,
        coordinateSystem = 0x0000000000008000,
        nCells = 0x0000000000010000,
        cellSize = 0x0000000000020000,
        blanking = 0x0000000000040000,
        batteryVoltage = 0x0000000000080000,
        pressureSensorTemperature = 0x0000000000100000,       // Pressure sensor
        magnetometerTemperature = 0x0000000000200000,         // Compass
        realTimeClockTemperature = 0x0000000000400000,        // Echo/Analog/Vosual CTD
        magnHxHyHz = 0x0000000000800000,             // Compass
        accl3D = 0x0000000001000000,                 // Evt. Tilt
        ambiguityVelocity = 0x0000000002000000,      // Evt
        velocityScaling = 0x0000000004000000,        // Evt
        powerLevel = 0x0000000008000000,             // Evt. Used for AWAC, LADC, PD12
        error = 0x0000000010000000,                  // Always (evt. > 0)
        status = 0x0000000020000000,                 // Always
        avgDepthSpeed = 0x0000000040000000,
        avgDepthDirection = 0x0000000080000000,
        /// <summary>
        /// From bit 32 upward, values no longer fit in 32 bits. Mask in ulong, because a cast to
        /// uint drops these bits.
        /// </summary>
        numAvgPings = 0x0000000100000000,            // numb averaged ping
        nominalCorrelation = 0x0000000200000000,     // Evt. Used for all beam forming
        /// <summary>
        /// These four bits have no matching field in ProfileStructV7.
        /// </summary>
        ctdTemperature = 0x0000000400000000,
        ctdPressure = 0x0000000800000000,
        ctdConductivity = 0x0000001000000000,
        stmValues = 0x0000002000000000
    }
}
