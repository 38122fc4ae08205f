/*
 * Decodes the packed fields of AD2CP record structures into library types. Timestamps stored as
 * years since 1900, a zero-based month and a count of 100-microsecond units become DateTime
 * values, and bit fields inside the status, error and beam/coordinate/cell words become
 * InstrumentStatus, InstrumentError, DvlStatus and processed-wave values. Each method is a static
 * function of one struct or byte array, and the class holds no fields, so calls can be made in any
 * order. For ProfileStructV3 and the bottom-track structs, GetCoordinateSystem builds on
 * GetRawCoordinateSystem, while the V5 and V7 profiles read a dedicated field. Record versions
 * place the same flags at different bit positions, so the overload must match the struct type the
 * record was read into.
 */
using System;
using Calsatra.Core.Data;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class ConvertHelper
    {
        /// <summary>
        /// Convert the 8byte year, month, day, hour, mins, secs, timebase memory structure to a DateTime
        /// </summary>
        /// <param name="data">Byte Stream of 8 bytes of YMDHMSA structure</param>
        /// <param name="offset">Start position in Byte Stream</param>
        public static DateTime GetReadDateTime(byte[] data, int offset, DateTimeKind dateTimeKind)
        {
            // Reads eight bytes starting at offset: year since 1900, zero-based month, day, hour,
            // minute and second, then a 16-bit count of 100-microsecond units. BitConverter reads
            // that count in the machine's byte order, and the caller must leave at least eight
            // bytes from offset. Dividing the count by ten gives whole milliseconds, and the
            // remainder times 100 is added back as microseconds. For example, a count of 9876
            // gives 987 ms plus 600 µs. A count of 10000 or more, a month byte above 11 or a day
            // of zero makes the DateTime constructor throw ArgumentOutOfRangeException.
            return new DateTime(data[offset] + 1900, data[offset + 1] + 1, data[offset + 2], data[offset + 3],
                data[offset + 4], data[offset + 5], BitConverter.ToUInt16(data, offset + 6) / 10, dateTimeKind).AddMicroseconds((BitConverter.ToUInt16(data, offset + 6) % 10) * 100);
        }

        /// <summary>
        /// Uses the same split as GetReadDateTime, but reads the fields from the struct, so no byte
        /// order is involved. A stored month of 0 is January, and the day is used as stored.
        /// microSeconds100 must stay below 10000, because microSeconds100 / 10 becomes the
        /// millisecond argument, which the constructor limits to 0–999.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.ProfileStructV3 data, DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        /// <summary>
        /// Same timestamp rule as the profile overloads. Here the caller must pass the DateTimeKind
        /// because it has no default.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.GnssStructV1 data, DateTimeKind dateTimeKind)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        public static DateTime GetDateTime(this AD2CP.Models.ProfileStructV5 data, DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        public static DateTime GetDateTime(this AD2CP.Models.ProfileStructV7 data, DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        /// <summary>
        /// The beam count sits in the top nibble, bits 15–12, of beams_cy_cells. For example,
        /// 0x4814 gives 4 beams, raw coordinate system 2 and 20 cells.
        /// </summary>
        public static int GetBeams(this AD2CP.Models.ProfileStructV3 data)
        {
            // Get the number of beams.
            return (data.beams_cy_cells & 61440) >> 12; //F000;
        }

        /// <summary>
        /// Bits 11–10 hold a two-bit code, so the result is 0 to 3. GetCoordinateSystem maps 0, 1
        /// and 2 and rejects 3.
        /// </summary>
        public static int GetRawCoordinateSystem(this AD2CP.Models.ProfileStructV3 data)
        {
            return (data.beams_cy_cells & 0xC00) >> 10;
        }

        /// <summary>
        /// The low ten bits give a cell count from 0 to 1023. The beam and coordinate bits above
        /// them are masked off.
        /// </summary>
        public static int GetCells(this AD2CP.Models.ProfileStructV3 data)
        {
            return (data.beams_cy_cells & 0x3FF);
        }

        public static int GetEchoCells(this AD2CP.Models.ProfileStructV3 data)
        {
            return (data.beams_cy_cells);
        }
        public static int GetSpectrumBeams(this AD2CP.Models.ProfileStructV3 data)
        {
            return ((data.beams_cy_cells & 0xF000) >> 13);
        }
        public static int GetSpectrumCells(this AD2CP.Models.ProfileStructV3 data)
        {
            return (data.beams_cy_cells & 0x1FFF);
        }
        /// <summary>
        /// Turns the raw two-bit code into the enum: 0 is ENU, 1 is XYZ and 2 is BEAM. The only
        /// other value a two-bit field can hold, 3, raises DataFormatException, so a record with
        /// that code stops the caller rather than being given a frame.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystem(this AD2CP.Models.ProfileStructV3 data)
        {
            switch (data.GetRawCoordinateSystem())
            {
                case 2:
                    return CoordinateSystem.BEAM;
                case 1:
                    return CoordinateSystem.XYZ;
                case 0:
                    return CoordinateSystem.ENU;
                default:
                    throw new DataFormatException($"Unknown coordinate system value {data.GetRawCoordinateSystem()}");
            }
        }

        /// <summary>
        /// Unlike the V3 overload, the code comes from the struct's own coordinateSystem field
        /// rather than bits of another word. Any value other than 0, 1 or 2 throws
        /// DataFormatException.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystem(this AD2CP.Models.ProfileStructV5 data)
        {
            switch (data.coordinateSystem)
            {
                case 2:
                    return CoordinateSystem.BEAM;
                case 1:
                    return CoordinateSystem.XYZ;
                case 0:
                    return CoordinateSystem.ENU;
                default:
                    throw new DataFormatException($"Unknown coordinate system value {data.coordinateSystem}");
            }
        }

        /// <summary>
        /// Same mapping as the V5 overload, read from the V7 struct's coordinateSystem field.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystem(this AD2CP.Models.ProfileStructV7 data)
        {
            switch (data.coordinateSystem)
            {
                case 2:
                    return CoordinateSystem.BEAM;
                case 1:
                    return CoordinateSystem.XYZ;
                case 0:
                    return CoordinateSystem.ENU;
                default:
                    throw new DataFormatException($"Unknown coordinate system value {data.coordinateSystem}");
            }
        }

        /// <summary>
        /// Splits the V3 status word: bits 31–28 wakeup reason, 27–25 orientation, 23–22
        /// auto-orientation mode, bit 16 active configuration, 15–12 echo sounder index and 9–5
        /// frequency bin. Codes with no case leave the property as the InstrumentStatus constructor
        /// set it. When bit 31 of the error word is set, its upper 16 bits become
        /// UnderlyingStatus0; otherwise that is 0. For example, status 0x1A410000 gives
        /// PowerApplied, Down, AutoUpDown and active configuration 1.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.ProfileStructV3 data)
        {
            // WakeupStatus
            var result = new InstrumentStatus();
            // The wakeup field is four bits wide, but only codes 0–3 are mapped. Codes 4–15 assign
            // nothing.
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    result.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    result.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    result.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    result.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 25) & 0x7;
            // Three-bit orientation code. 0 and 4 both mean Up, and 1 and 5 both mean Down. Codes
            // 2, 3 and 6 are not mapped, so Orientation is not assigned for them.
            switch (state)
            {
                case 0:
                case 4:
                    result.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    result.Orientation = Orientation.Down;
                    break;
                case 7:
                    result.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 22) & 0x3)
            {
                // Bits 23–22 are masked with 0x3, so all four possible codes have a case here and
                // AutoOrientation is always assigned.
                case 0:
                    result.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    result.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    result.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    result.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Active Configuration
            result.ActiveConfiguration = (Int32)(data.status >> 16) & 0x1;

            // Echo Sounder Index
            result.EchoSounderIndex = (Int32)(data.status >> 12) & 0xF;

            // Echo Sounder FBin
            result.EchoSounderFreqBin = (Int32)(data.status >> 5) & 0x1F;

            // Error Status
            if (((data.error >> 31) & 0x01) != 0)
                result.UnderlyingStatus0 = (UInt16)((data.error >> 16) & 0xFFFF);
            else
                result.UnderlyingStatus0 = 0;

            // The whole status word is kept alongside the decoded fields, so any bits this method
            // does not decode can still be read from the result.
            result.UnderlyingStatus = data.status;

            return result;
        }

        /// <summary>
        /// The V5 layout differs from V3. Orientation and auto-orientation are four-bit fields at
        /// bits 27–24 and 23–20, the previous wakeup reason sits at bits 19–16, and the low four
        /// bits are single flags: averaged data, active configuration, low-voltage skip of the last
        /// measurement and in-air. The frequency bin stays at bits 9–5. No echo sounder index is
        /// decoded.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.ProfileStructV5 data)
        {
            var status = new InstrumentStatus();
            // Wake status
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    status.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    status.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    status.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    status.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }


            // Prev Wake status
            state = (data.status >> 16) & 0xF;
            // The previous wakeup reason uses the same 0–3 codes as the current one, four bits
            // lower in the word.
            switch (state)
            {
                case 0:
                    status.PrevWakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    status.PrevWakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    status.PrevWakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    status.PrevWakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 24) & 0xF;
            // This field is four bits wide here rather than three, so codes 8–15 are also left
            // unmapped alongside 2, 3 and 6.
            switch (state)
            {
                case 0:
                case 4:
                    status.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    status.Orientation = Orientation.Down;
                    break;
                case 7:
                    status.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 20) & 0xF)
            {
                // With a four-bit field, only codes 0–3 set AutoOrientation. Codes 4–15 leave it
                // untouched.
                case 0:
                    status.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    status.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    status.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    status.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Averaged Data
            status.AveragedData = (Int32)(data.status) & 0x1;

            // Active Configuration
            status.ActiveConfiguration = (Int32)(data.status >> 1) & 0x1;

            // LastMeasLowVoltageSkip
            status.LastMeasLowVoltageSkip = (Int32)(data.status >> 2) & 0x1;

            // InAir
            status.InAir = (Int32)(data.status >> 3) & 0x1;

            // Echo Sounder FBin
            status.EchoSounderFreqBin = (Int32)(data.status >> 5) & 0x1F;

            // For V5 the error word is not consulted, so UnderlyingStatus0 is set to zero
            // explicitly.
            status.UnderlyingStatus0 = 0;

            status.UnderlyingStatus = data.status;

            return status;
        }

        /// <summary>
        /// Decodes the V7 status word with the same bit layout and code tables as the V5 overload.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.ProfileStructV7 data)
        {
            var status = new InstrumentStatus();
            // Wake status
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    status.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    status.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    status.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    status.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }


            // Prev Wake status
            state = (data.status >> 16) & 0xF;
            switch (state)
            {
                case 0:
                    status.PrevWakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    status.PrevWakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    status.PrevWakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    status.PrevWakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 24) & 0xF;
            switch (state)
            {
                case 0:
                case 4:
                    status.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    status.Orientation = Orientation.Down;
                    break;
                case 7:
                    status.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 20) & 0xF)
            {
                case 0:
                    status.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    status.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    status.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    status.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Averaged Data
            status.AveragedData = (Int32)(data.status) & 0x1;

            // Active Configuration
            status.ActiveConfiguration = (Int32)(data.status >> 1) & 0x1;

            // LastMeasLowVoltageSkip
            status.LastMeasLowVoltageSkip = (Int32)(data.status >> 2) & 0x1;

            // InAir
            status.InAir = (Int32)(data.status >> 3) & 0x1;

            // Echo Sounder FBin
            status.EchoSounderFreqBin = (Int32)(data.status >> 5) & 0x1F;

            // As for V5, UnderlyingStatus0 is set to zero and the error word is not read.
            status.UnderlyingStatus0 = 0;

            status.UnderlyingStatus = data.status;

            return status;
        }
        /// <summary>
        /// Only the low 16 bits of the error word are kept, so the bits above them, which GetStatus
        /// reads for UnderlyingStatus0, are not part of the error code. Casting to the enum does
        /// not check that the value is defined, so unknown codes pass through as plain numbers.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.ProfileStructV3 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)(data.error & 0xFFFF),
                UnderlyingError = (data.error & 0xFFFF)
            };
        }

        /// <summary>
        /// Same 16-bit mask as V3, with an explicit uint cast on the stored copy.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.ProfileStructV5 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)(data.error & 0xFFFF),
                UnderlyingError = (uint)(data.error & 0xFFFF)
            };
        }

        /// <summary>
        /// V7 keeps the low 32 bits of the error word instead of only 16, so error codes above
        /// 0xFFFF reach the enum value.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.ProfileStructV7 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)(data.error & 0xFFFFFFFF),
                UnderlyingError = (data.error & 0xFFFFFFFF)
            };
        }

        /// <summary>
        /// Each of the four low nibbles is a one-based beam number, and subtracting 1 makes it
        /// zero-based. A zero nibble becomes -1. For example, dataSetDefinition 0x0321 gives [0, 1,
        /// 2, -1]. Bits above 15 are ignored.
        /// </summary>
        public static Int32[] DataSetBeamMap(this AD2CP.Models.ProfileStructV3 data)
        {
            // Return the beam map for the data set definition.
            // This will return the BEAM index for the current source index.
            // -1 will be returned for any source index that is not found
            var index = data.dataSetDefinition;

            return new[]
            {
                (index & 0xF) - 1,
                ((index & 0xF0) >> 4) - 1,
                ((index & 0xF00) >> 8) - 1,
                ((index & 0xF000) >> 12) - 1
            };
        }

        /// <summary>
        /// Same nibble decoding as the profile overload, applied to the V1 bottom-track data set
        /// definition.
        /// </summary>
        public static Int32[] DataSetBeamMap(this AD2CP.Models.BottomTrackStructV1 data)
        {
            // Return the beam map for the data set definition.
            // This will return the BEAM index for the current source index.
            // -1 will be returned for any source index that is not found
            var index = data.dataSetDefinition;
            return new[]
            {
                (index & 0xF) - 1,
                ((index & 0xF0) >> 4) - 1,
                ((index & 0xF00) >> 8) - 1,
                ((index & 0xF000) >> 12) - 1
            };
        }

        /// <summary>
        /// Same nibble decoding as the profile overload, applied to the V9 bottom-track data set
        /// definition.
        /// </summary>
        public static Int32[] DataSetBeamMap(this AD2CP.Models.BottomTrackStructV9 data)
        {
            // Return the beam map for the data set definition.
            // This will return the BEAM index for the current source index.
            // -1 will be returned for any source index that is not found
            var index = data.dataSetDefinition;
            return new[]
            {
                (index & 0xF) - 1,
                ((index & 0xF0) >> 4) - 1,
                ((index & 0xF00) >> 8) - 1,
                ((index & 0xF000) >> 12) - 1
            };
        }

        /// <summary>
        /// Bottom-track V1 timestamp with the same year, month and 100-microsecond rules. The
        /// DateTimeKind must be given explicitly.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.BottomTrackStructV1 data, DateTimeKind dateTimeKind)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        public static DateTime GetDateTime(this AD2CP.Models.BottomTrackStructV9 data, DateTimeKind dateTimeKind)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds,
                data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        /// <summary>
        /// Raw echo sounder records use the same timestamp layout. Here the kind defaults to
        /// Unspecified.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.RawEchoSounderStructV1 data, DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds, data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        /// <summary>
        /// Processed-wave timestamp. Out-of-range fields throw from the DateTime constructor like
        /// every other overload.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.ProcessedWaveStructV1 data, DateTimeKind dateTimeKind)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds, data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);
        }

        /// <summary>
        /// The error word is cast whole, with no mask, so the enum value and UnderlyingError carry
        /// the same number.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.BottomTrackStructV1 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)data.error,
                UnderlyingError = data.error
            };
        }

        public static InstrumentError GetErrorTypes(this AD2CP.Models.BottomTrackStructV9 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)data.error,
                UnderlyingError = data.error
            };
        }

        /// <summary>
        /// Reads wakeup, orientation and auto-orientation from the same bits as the V3 profile. The
        /// active configuration, however, comes from bit 21 instead of bit 16. No echo sounder
        /// index, frequency bin or UnderlyingStatus0 is set.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.BottomTrackStructV1 data)
        {
            // WakeupStatus
            var result = new InstrumentStatus();
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    result.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    result.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    result.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    result.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 25) & 0x7;
            switch (state)
            {
                case 0:
                case 4:
                    result.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    result.Orientation = Orientation.Down;
                    break;
                case 7:
                    result.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 22) & 0x3)
            {
                case 0:
                    result.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    result.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    result.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    result.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Active Configuration
            result.ActiveConfiguration = (Int32)(data.status >> 21) & 0x1;

            result.UnderlyingStatus = data.status;

            return result;
        }

        /// <summary>
        /// Bottom-track V9 status uses the same bit positions as V1, including the active
        /// configuration at bit 21.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.BottomTrackStructV9 data)
        {
            // WakeupStatus
            var result = new InstrumentStatus();
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    result.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    result.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    result.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    result.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 25) & 0x7;
            switch (state)
            {
                case 0:
                case 4:
                    result.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    result.Orientation = Orientation.Down;
                    break;
                case 7:
                    result.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 22) & 0x3)
            {
                case 0:
                    result.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    result.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    result.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    result.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Active Configuration
            result.ActiveConfiguration = (Int32)(data.status >> 21) & 0x1;

            result.UnderlyingStatus = data.status;

            return result;
        }

        /// <summary>
        /// The raw echo sounder error word is used unmasked for both the enum and UnderlyingError.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.RawEchoSounderStructV1 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)data.error,
                UnderlyingError = data.error
            };
        }

        /// <summary>
        /// Uses the V3 profile status layout, with active configuration at bit 16, echo sounder
        /// index at bits 15–12 and frequency bin at bits 9–5. It does not derive UnderlyingStatus0
        /// from the error word.
        /// </summary>
        public static InstrumentStatus GetStatus(this AD2CP.Models.RawEchoSounderStructV1 data)
        {
            // WakeupStatus
            var result = new InstrumentStatus();
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    result.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    result.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    result.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    result.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Orientation
            state = (data.status >> 25) & 0x7;
            switch (state)
            {
                case 0:
                case 4:
                    result.Orientation = Orientation.Up;
                    break;
                case 1:
                case 5:
                    result.Orientation = Orientation.Down;
                    break;
                case 7:
                    result.Orientation = Orientation.Ahrs;
                    break;
            }

            // Autotilt
            switch ((data.status >> 22) & 0x3)
            {
                case 0:
                    result.AutoOrientation = AutoOrientation.Fixed;
                    break;
                case 1:
                    result.AutoOrientation = AutoOrientation.AutoUpDown;
                    break;
                case 2:
                    result.AutoOrientation = AutoOrientation.Auto3d;
                    break;
                case 3:
                    result.AutoOrientation = AutoOrientation.Ahrs3d;
                    break;
            }

            // Active Configuration
            result.ActiveConfiguration = (Int32)(data.status >> 16) & 0x1;

            // Echo Sounder Index
            result.EchoSounderIndex = (Int32)(data.status >> 12) & 0xF;

            // Echo Sounder FBin
            result.EchoSounderFreqBin = (Int32)(data.status >> 5) & 0x1F;

            result.UnderlyingStatus = data.status;

            return result;
        }
        /// <summary>
        /// Bits 11–10 of the V1 bottom-track beams_cy_cells word, the same position as in
        /// ProfileStructV3.
        /// </summary>
        public static Int32 GetRawCoordinateSystem(this AD2CP.Models.BottomTrackStructV1 data)
        {
            return (data.beams_cy_cells & 0xC00) >> 10;
        }
        /// <summary>
        /// 0 maps to ENU, 1 to XYZ and 2 to BEAM. A raw 3 throws DataFormatException.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystem(this BottomTrackStructV1 data)
        {
            switch (data.GetRawCoordinateSystem())
            {
                case 2:
                    return CoordinateSystem.BEAM;
                case 1:
                    return CoordinateSystem.XYZ;
                case 0:
                    return CoordinateSystem.ENU;
                default:
                    throw new DataFormatException($"Unknown coordinate system value {data.GetRawCoordinateSystem()}");
            }
        }
        /// <summary>
        /// In V9 the field is bits 4–3 of the single-byte-range beams_cy value. For example, 0x90
        /// gives 2, which is BEAM, and GetBeams on the same value gives 4.
        /// </summary>
        public static Int32 GetRawCoordinateSystem(this AD2CP.Models.BottomTrackStructV9 data)
        {
            return (data.beams_cy & 0x18) >> 3;
        }
        /// <summary>
        /// Same code table as V1, but read through the V9 bit position.
        /// </summary>
        public static CoordinateSystem GetCoordinateSystem(this BottomTrackStructV9 data)
        {
            switch (data.GetRawCoordinateSystem())
            {
                case 2:
                    return CoordinateSystem.BEAM;
                case 1:
                    return CoordinateSystem.XYZ;
                case 0:
                    return CoordinateSystem.ENU;
                default:
                    throw new DataFormatException($"Unknown coordinate system value {data.GetRawCoordinateSystem()}");
            }
        }
        /// <summary>
        /// Top nibble of beams_cy_cells, so 0 to 15, as for the V3 profile.
        /// </summary>
        public static Int32 GetBeams(this AD2CP.Models.BottomTrackStructV1 data)
        {
            // Get the number of beams.
            return (data.beams_cy_cells & 0xF000) >> 12; // F000;
        }
        /// <summary>
        /// Bits 7–5 of beams_cy, so at most 7 beams can be represented.
        /// </summary>
        public static Int32 GetBeams(this AD2CP.Models.BottomTrackStructV9 data)
        {
            // Get the number of beams.
            return (data.beams_cy & 0xE0) >> 5;
        }

        /// <summary>
        /// DVL timestamp using the same split of microSeconds100 into milliseconds and leftover
        /// microseconds.
        /// </summary>
        public static DateTime GetDateTime(this AD2CP.Models.DvlStructV21 data, DateTimeKind dateTimeKind)
        {
            return new DateTime(data.year + 1900, data.month + 1, data.day, data.hour, data.minute, data.seconds, data.microSeconds100 / 10, dateTimeKind).AddMicroseconds((data.microSeconds100 % 10) * 100);

        }
        /// <summary>
        /// The DVL error word is cast unmasked into InstrumentErrorTypes.
        /// </summary>
        public static InstrumentError GetErrorTypes(this AD2CP.Models.DvlStructV21 data)
        {
            return new InstrumentError
            {
                Error = (InstrumentErrorTypes)data.error,
                UnderlyingError = data.error
            };
        }
        /// <summary>
        /// Only the wakeup reason in bits 31–28 and a validity field in the low 20 bits are
        /// decoded. Bits 27–20 are kept only through UnderlyingStatus. The 20-bit value is cast to
        /// DvlValidTypes as is, so the decoded value depends on how that enum assigns its bits.
        /// Wakeup codes above 3 leave WakeupStatus unassigned.
        /// </summary>
        public static DvlStatus GetDvlStatus(this AD2CP.Models.DvlStructV21 data)
        {
            // WakeupStatus
            var result = new DvlStatus();
            var state = (data.status >> 28) & 0xF;
            switch (state)
            {
                case 0:
                    result.WakeupStatus = WakeupStatusType.BadPower;
                    break;
                case 1:
                    result.WakeupStatus = WakeupStatusType.PowerApplied;
                    break;
                case 2:
                    result.WakeupStatus = WakeupStatusType.Break;
                    break;
                case 3:
                    result.WakeupStatus = WakeupStatusType.RTCAlarm;
                    break;
            }

            // Valid state
            result.Valid = (DvlValidTypes)(data.status & 0xFFFFF);

            result.UnderlyingStatus = data.status;

            return result;
        }

        /// <summary>
        /// Processed-wave records have their own error enum. The raw word is cast unmasked.
        /// </summary>
        public static ProcessedWaveError GetErrorTypes(this ProcessedWaveStructV1 data)
        {
            return new ProcessedWaveError
            {
                Error = (ProcessedWaveErrorTypes)data.error,
                UnderlyingError = data.error
            };
        }

        /// <summary>
        /// Only the active configuration at bit 16 is decoded, and the full word is kept in
        /// UnderlyingStatus.
        /// </summary>
        public static ProcessedWaveStatus GetStatus(this ProcessedWaveStructV1 data)
        {
            return new ProcessedWaveStatus
            {
                ActiveConfiguration = (Int32)(data.status >> 16) & 0x1,
                UnderlyingStatus = data.status
            };
        }
    }
}
