/*
 * Decodes a sensor record from a DataBlock into a SensorData object, for three record layouts told
 * apart by a version field. Each method pins the block bytes, overlays a struct at offset 0,
 * throws InvalidVersionException on a version mismatch, and then copies fields. V3 scales raw
 * integers, while V5 and V7 mostly copy values as stored. An existing SensorData passed in is
 * filled in place, and any value gated by a clear flag keeps what the instance already held; with
 * null, a new instance is made. The obsolete overloads wrap a raw byte array in a DataBlock at
 * offset 0 and forward.
 */
using System;
using System.Runtime.InteropServices;
using Calsatra.Core.Common;
using Calsatra.Core.Data;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class Sensor
    {
        [Obsolete("This Method is Deprecated use DeSerializeV3(DataBlock block)")]
        public static SensorData DeSerializeV3(this SensorData sensor, DataBlockType type, byte[] data)
        {
            return DeSerializeV3(sensor, new DataBlock(type, data, 0));
        }
        public static SensorData DeSerializeV3(this SensorData sensor, DataBlock block)
        {
            if (sensor == null)
                sensor = new SensorData();

            sensor.RawData = block;

            using (var pin = block.Data.PinBlock())
            {
                var data = pin.As<ProfileStructV3>(0);

                // The V3 layout must report version 3.
                if (data.version != 3)
                    throw new InvalidVersionException();


                // These bit flags decide both which fields are filled and where the later
                // variable-length sections begin.
                var enabled = (EnabledDataTypes)data.enabledData;

                sensor.Timestamp = data.GetDateTime(DateTimeKind.Unspecified);
                if (enabled.HasFlag(EnabledDataTypes.Temperature))
                    sensor.Temperature = data.temperature * 0.01f;//C
                sensor.SoundSpeed = data.soundSpeed * 0.1f;//m/s
                if (enabled.HasFlag(EnabledDataTypes.Pressure))
                    sensor.Pressure = data.pressure * 0.001f;//dbar
                // Heading is only filled when both the accelerometer and the magnetometer are
                // enabled.
                if (enabled.HasFlag(EnabledDataTypes.Accelerometer) && enabled.HasFlag(EnabledDataTypes.Magnetometer))
                    sensor.Heading = data.heading * 0.01f;
                if (enabled.HasFlag(EnabledDataTypes.Accelerometer))
                {
                    sensor.Pitch = data.pitch * 0.01f;
                    sensor.Roll = data.roll * 0.01f;
                }
                // Raw 120 gives 120 / 5 - 4 = 20 C.
                sensor.PressureSensorTemperature = data.pressureSensorTemperature / 5f - 4;//C
                sensor.MagnetometerTemperature = data.magnetometerTemperature * 0.001f;//C
                sensor.RTCTemperature = data.realTimeClockTemperature * 0.01f;//C
                sensor.Battery = data.battery * 0.1f;//V
                sensor.TransmitEnergy = data.transmitEnergy;
                sensor.Error = data.GetErrorTypes();
                sensor.Status = data.GetStatus();
                sensor.EnsembleCounter = data.ensembleCounter;
                if (enabled.HasFlag(EnabledDataTypes.Magnetometer))
                    sensor.MagneticFlux = new DataVector<float>(new float[] { data.magnHxHyHz[0], data.magnHxHyHz[1], data.magnHxHyHz[2] });//Gauss
                if (enabled.HasFlag(EnabledDataTypes.Accelerometer))
                    sensor.Acceleration = new DataVector<float>(new float[] { data.accl3D[0] / 16384f, data.accl3D[1] / 16384f, data.accl3D[2] / 16384f });//g

                var beams = data.GetBeams();
                var cells = data.GetCells();

                // Two bytes per velocity value and one per amplitude or correlation value. With 4
                // beams, 20 cells and all three enabled, that is 160 + 80 + 80 = 320 bytes.
                var velOffset = enabled.HasFlag(EnabledDataTypes.Velocity) ? beams * cells * 2 : 0;//v
                var ampOffset = enabled.HasFlag(EnabledDataTypes.Amplitude) ? beams * cells * 1 : 0;//a
                var corOffset = enabled.HasFlag(EnabledDataTypes.Correlation) ? beams * cells * 1 : 0;//c

                var altimeterOffset = enabled.HasFlag(EnabledDataTypes.Altimeter) ? Marshal.SizeOf<AltimeterStruct>() : 0;
                var astOffset = enabled.HasFlag(EnabledDataTypes.Ast) ? Marshal.SizeOf<AltimeterASTStruct>() : 0;

                // After offsetOfData the sections follow in this order: velocity, amplitude,
                // correlation, altimeter, AST, raw altimeter, echo, IMU, percent good, standard
                // deviation. Only IMU and standard deviation are read; the rest are only measured
                // to find those two.
                var altimeterRawStart =
                    (int)(data.offsetOfData + velOffset + ampOffset + corOffset + altimeterOffset + astOffset);
                var altimeterRawOffset = altimeterRawStart;
                if (enabled.HasFlag(EnabledDataTypes.AltimeterRaw))
                    altimeterRawOffset += Marshal.SizeOf<AltimeterRawStruct>();
                // The raw altimeter section is its struct plus 2 bytes per sample, with the count
                // read from the struct itself; 100 samples add 200 bytes.
                if (enabled.HasFlag(EnabledDataTypes.AltimeterRaw))
                {
                    var altimeterRaw = pin.As<AltimeterRawStruct>(altimeterRawStart);
                    altimeterRawOffset += (int)altimeterRaw.numberOfSamples * 2;
                }
                // The echo section takes 2 bytes per echo cell.
                var echoOffset = altimeterRawOffset + (enabled.HasFlag(EnabledDataTypes.Echo) ? data.GetEchoCells() * 2 : 0);
                if (enabled.HasFlag(EnabledDataTypes.Imu))
                {
                    var ahrs = pin.As<ImuStruct>(echoOffset);
                    sensor.AhrsRotMatrix = new DataVector<float>(ahrs.rotMatrix);

                    sensor.AhrsQuaternionW = ahrs.quaternionW;
                    sensor.AhrsQuaternionX = ahrs.quaternionX;
                    sensor.AhrsQuaternionY = ahrs.quaternionY;
                    sensor.AhrsQuaternionZ = ahrs.quaternionZ;

                    sensor.AhrsGyroX = ahrs.gyroX;
                    sensor.AhrsGyroY = ahrs.gyroY;
                    sensor.AhrsGyroZ = ahrs.gyroZ;
                }

                // The IMU struct is followed by one percent-good byte per cell before the
                // standard-deviation struct.
                var pdOffset = echoOffset + (enabled.HasFlag(EnabledDataTypes.Imu) ? Marshal.SizeOf<ImuStruct>() : 0) + (enabled.HasFlag(EnabledDataTypes.PctGood) ? data.GetCells() : 0);

                if (enabled.HasFlag(EnabledDataTypes.StDev))
                {
                    var stdev = pin.As<StdDevStruct>(pdOffset);

                    // Same scale factors as the main pitch, roll, heading and pressure values.
                    sensor.StdDevPitch = stdev.pitch * 0.01f;
                    sensor.StdDevRoll = stdev.roll * 0.01f;
                    sensor.StdDevHeading = stdev.heading * 0.01f;
                    sensor.StdDevPressure = stdev.pressure * 0.001f;
                    sensor.AbsPressure = stdev.absPressure;
                }
            }

            return sensor;
        }

        [Obsolete("This Method is Deprecated use DeSerializeV5(DataBlock block)")]
        public static SensorData DeSerializeV5(this SensorData sensor, DataBlockType type, byte[] data)
        {
            return DeSerializeV5(sensor, new DataBlock(type, data, 0));
        }
        public static SensorData DeSerializeV5(this SensorData sensor, DataBlock block)
        {
            if (sensor == null)
                sensor = new SensorData();

            sensor.RawData = block;

            using (var pin = block.PinBlock())
            {
                var data = pin.As<ProfileStructV5>(0);

                // The V5 layout must report version 5.
                if (data.version != 5)
                    throw new InvalidVersionException();

                // Fields are assigned as stored, with no scaling, except acceleration below.
                sensor.Timestamp = data.GetDateTime(DateTimeKind.Unspecified);
                sensor.Temperature = data.temperature;
                sensor.SoundSpeed = data.soundSpeed;
                sensor.Pressure = data.pressure;
                sensor.Heading = data.heading;
                sensor.Pitch = data.pitch;
                sensor.Roll = data.roll;
                sensor.StdDevPitch = data.stdPitch;
                sensor.StdDevRoll = data.stdRoll;
                sensor.StdDevHeading = data.stdHeading;
                sensor.StdDevPressure = data.stdPressure;
                sensor.PressureSensorTemperature = data.pressureSensorTemperature;
                sensor.MagnetometerTemperature = data.magnetometerTemperature;
                sensor.RTCTemperature = data.realTimeClockTemperature;
                sensor.Battery = data.batteryVoltage;
                sensor.BatteryPercentage = (float)data.batteryPercentage;
                sensor.PowerLevel = data.powerLevel;
                sensor.Error = data.GetErrorTypes();
                sensor.Status = data.GetStatus();
                sensor.AtmPressure = data.atmosphericPressure;
                sensor.MagneticFlux = new DataVector<float>(new float[] { data.magnHxHyHz[0], data.magnHxHyHz[1], data.magnHxHyHz[2] });//Gauss
                // Acceleration is still divided by 16384 counts per g.
                sensor.Acceleration = new DataVector<float>(new float[] { data.accl3D[0] / 16384f, data.accl3D[1] / 16384f, data.accl3D[2] / 16384f });
            }

            return sensor;
        }

        public static SensorData DeSerializeV7(this SensorData sensor, DataBlock block)
        {
            if (sensor == null)
                sensor = new SensorData();

            sensor.RawData = block;

            using (var pin = block.Data.PinBlock())
            {
                var data = pin.As<ProfileStructV7>(0);

                // This layout is checked against version 0, not 7.
                if (data.version != 0)
                    throw new InvalidVersionException();

                // Instrument configuration flags gate temperature, pressure, heading and tilt,
                // which V3 gated through enabledData instead.
                var instrumentConfig = (InstrumentConfigTypes)data.instrumentConfig;
                
                sensor.Timestamp = data.GetDateTime(DateTimeKind.Unspecified);
                sensor.SoundSpeed = data.soundSpeed;
                if (instrumentConfig.HasFlag(InstrumentConfigTypes.WaterTemperatureSensor))
                    sensor.Temperature = data.temperature;
                if (instrumentConfig.HasFlag(InstrumentConfigTypes.PressureSensor))
                    sensor.Pressure = data.pressure;
                if (instrumentConfig.HasFlag(InstrumentConfigTypes.Compass))
                    sensor.Heading = data.heading;

                if (instrumentConfig.HasFlag(InstrumentConfigTypes.TiltSensor))
                {
                    sensor.Pitch = data.pitch;
                    sensor.Roll = data.roll;
                }
                sensor.StdDevPressure = data.stdPressure;
                sensor.StdDevHeading = data.stdHeading;
                sensor.StdDevPitch = data.stdPitch;
                sensor.StdDevRoll = data.stdRoll;
                sensor.Battery = data.batteryVoltage;
                sensor.PressureSensorTemperature = data.pressureSensorTemperature;
                sensor.MagnetometerTemperature = data.magnetometerTemperature;
                sensor.RTCTemperature = data.realTimeClockTemperature;
                sensor.MagneticFlux = new DataVector<float>(new float[] { data.magnHxHyHz[0], data.magnHxHyHz[1], data.magnHxHyHz[2] });//Gauss
                // Acceleration is copied without the 16384 division used in V3 and V5.
                sensor.Acceleration = new DataVector<float>(new float[] { data.accl3D[0], data.accl3D[1], data.accl3D[2] });
                sensor.PowerLevel = data.powerLevel;
                sensor.Error = data.GetErrorTypes();
                sensor.Status = data.GetStatus();
            }

            return sensor;
        }
    }
}
