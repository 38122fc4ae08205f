/*
 * Single-bit UInt16 masks over bits 0–4. RechargeableBattery | Compass gives 0x0014.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public enum InstrumentConfigTypes : UInt16
    {
        PressureSensor = 0x0001, // Bit 0
        WaterTemperatureSensor = 0x0002, // Bit 1
        Compass = 0x0004, // Bit 2
        TiltSensor = 0x0008, // Bit 3
        RechargeableBattery = 0x0010 // Bit 4
    }
}
