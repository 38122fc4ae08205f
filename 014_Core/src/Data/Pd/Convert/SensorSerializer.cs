/*
 * Decodes a binary sensor package into a SensorData: after the same tag, word-count size and clock
 * checks as the profile reader, it walks the buffer with a running index and scales raw integers
 * into battery, sound speed, heading, pitch, roll, pressure and temperature. The package type
 * decides whether a millisecond offset is present, where the two optional analog words sit and
 * which attitude scale applies. The analogs flags decide, slot by slot, whether a raw word is kept
 * as an analog input; slots left unset stay null.
 */
using System;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class SensorSerializer
    {
        public const int DataMinSize = 32;

        private const byte IdTag = 0xA5;

        public static SensorData Deserialize(this SensorData s, byte[] data, PdAnalogs analogs, double salinity)
        {
            // length
            if (data.Length < SensorSerializer.DataMinSize)
            {
                throw new FormatException("Data structure for SensorData is to short (" + SensorSerializer.DataMinSize.ToString() + " byte minimum), unable to deserialize.");
            }

            Int32 index = 0;

            // Identifier tag
            if (data[index] != IdTag)
            {
                throw new FormatException("Invalid SensorData structure, id tag is not " + IdTag.ToString("X2") + " : 0x" + data[index].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[index] }) + "').");
            }

            index++;

            // Type
            PdDataTypes pdType = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[index]);
            index++;

            // Size
            UInt16 size = (UInt16)(BitConverter.ToUInt16(data, index) * 2);
            index += 2;

            // check size
            if (size != data.Length)
            {
                throw new FormatException("Invalid size for SensorData structure : " + data.Length.ToString() + " (" + size.ToString() + ").");
            }

            // timestamp
            var dateTime = PdTools.ClockToDateTime(data, index);
            index += 6;

            if (dateTime.HasValue == false)
            {
                throw new FormatException("Invalid timestamp for SensorData structure.");
            }

            s.Timestamp = dateTime.Value;

            // HR - 1ms timestamp
            if ((pdType == PdDataTypes.HRProfileData) || (pdType == PdDataTypes.Ad2cpAvg_4Beams)||(pdType==PdDataTypes.Ad2cpAvg_DF7))
            {
                var timeOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                s.Timestamp += TimeSpan.FromMilliseconds(timeOffset);
            }

            //Analog
            s.Analog = new UInt16?[2];

            // Error
            s.Error = (Calsatra.Core.Data.Pd.Models.PdErrors)Enum.ToObject(typeof(PdErrors), BitConverter.ToUInt16(data, index));
            index += 2;

            // In the older layouts the Analog1 word follows the error word; index moves past it
            // even when the flag is clear, so later fields stay aligned. Ad2cp packages carry no
            // analog words, so both slots stay null.
            if ((pdType != PdDataTypes.HRProfileData) && (pdType != PdDataTypes.Ad2cpAvg_4Beams) && (pdType !=PdDataTypes.Ad2cpAvg_DF7))
            {
                if ((analogs & PdAnalogs.Analog1) != 0)
                {
                    s.Analog[0] = BitConverter.ToUInt16(data, index);
                }
                else
                {
                    s.Analog[0] = null;
                }

                index += 2;
            }

            // Battery
            s.Battery = 0.1 * BitConverter.ToUInt16(data, index);
            index += 2;

            // Soundspeed
            if ((pdType != PdDataTypes.HRProfileData) && (pdType != PdDataTypes.Ad2cpAvg_4Beams) && (pdType!=PdDataTypes.Ad2cpAvg_DF7))
            {
                // With Analog2 set, the word is kept as an analog input and SoundSpeed waits for
                // the salinity calculation below; otherwise the word is sound speed in tenths, so
                // 15000 gives 1500.0.
                if ((analogs & PdAnalogs.Analog2) != 0)
                {
                    // use analog2 -> salinity based sound speed value (calculated once temperature and pressure are read).
                    s.Analog[1] = BitConverter.ToUInt16(data, index);
                }
                else
                {
                    s.Analog[1] = null;
                    s.SoundSpeed = 0.1 * BitConverter.ToUInt16(data, index);
                }
            }
            else
            {
                s.SoundSpeed = 0.1 * BitConverter.ToUInt16(data, index);
            }

            index += 2;
         
            // factor
            double f = ((pdType == PdDataTypes.Ad2cpAvg_4Beams)||(pdType==PdDataTypes.Ad2cpAvg_DF7)) ? 0.01 : 0.1;

            // Ad2cp types report attitude in hundredths and the others in tenths, so a raw heading
            // of 3600 gives 36.00 or 360.0; heading is read unsigned, pitch and roll signed.
            s.Heading = f * BitConverter.ToUInt16(data, index);
            index += 2;

            s.Pitch = f * BitConverter.ToInt16(data, index);
            index += 2;

            s.Roll = f * BitConverter.ToInt16(data, index);
            index += 2;

            // 17-20
            s.Status = (PdStatusBits)Enum.ToObject(typeof(PdStatusBits), data[index+1]);

            // 21-24  v3.1 (mPa)
            s.Pressure = 0.001 * ((BitConverter.ToUInt16(data, index+2) + (data[index] << 16)) * 0.1);
            // In this 4-byte block, byte 0 is the high byte of pressure, byte 1 the status bits
            // and bytes 2-3 the low word; (high << 16) + low is scaled by 0.0001, so high 1 and
            // low 0 give 6.5536.
            index += 4;

            // 25-26
            s.Temperature = 0.01 * BitConverter.ToInt16(data, index);
            index += 2;

            // salinity based sound speed
            if ((pdType != PdDataTypes.HRProfileData) && (pdType != PdDataTypes.Ad2cpAvg_4Beams) && (pdType != PdDataTypes.Ad2cpAvg_DF7) && ((analogs & PdAnalogs.Analog2) != 0))
            {
                // Runs only after both temperature and pressure are read, since the calculation
                // needs them; a missing value is passed as 0.
                s.SoundSpeed = (double)PdTools.CalculateSoundspeed((float)salinity, (float)s.Temperature.GetValueOrDefault(), (float)s.Pressure.GetValueOrDefault());
            }

            // HR packages carry both analog words after temperature instead of in the older slots;
            // a slot whose flag is clear stays null.
            if (pdType == PdDataTypes.HRProfileData)
            {
                if ((analogs & PdAnalogs.Analog1) != 0)
                {
                    s.Analog[0] = BitConverter.ToUInt16(data, index);
                }

                index += 2;

                if ((analogs & PdAnalogs.Analog2) != 0)
                {
                    s.Analog[1] = BitConverter.ToUInt16(data, index);
                }

                index += 2;
            }

            return s;
        }
    }
}
