using System;
using System.Collections.Generic;

namespace Calsatra.SeaConfig.StndApp
{
    public static class TelltaleParser
    {
        /// <summary>
        /// Parses the Telltale huffman code.
        /// </summary>
        /// <param name="transmitId">The first byte (Transmit ID) of the huffman code.</param>
        /// <param name="data">The second byte (Data) of the huffman code.</param>
        /// <param name="batteryBits">Number of bits for battery voltage. Default is 5.</param>
        /// <param name="batteryOffset">Offset added to battery voltage. Default is 10.</param>
        /// <param name="batteryScale">Scale factor for battery voltage. Default is 0.25.</param>
        public static Dictionary<string, object> ParseTelltale(int transmitId, int data, int batteryBits = 5, double batteryOffset = 10.0, double batteryScale = 0.25)
        {
            // Data is expected to fit in one byte; any higher bits would OR into the transmitId
            // byte.
            int huffmanCode = (transmitId << 8) | data;

            // Byte swap
            int fixedValue = ((huffmanCode & 0xFF) << 8) | ((huffmanCode >> 8) & 0xFF);
            // Subtracting 1 before masking makes a transmitId of 0 wrap to 0xFF, which sets both
            // flag bits.
            int id = (transmitId - 1) & 0xFF;

            // Extract ID fields
            int messageId = (id) & 0x07;

            // Extract bit flags
            bool depthOk = (id & (1 << 6)) != 0;
            bool orientUp = (id & (1 << 7)) != 0;

            // Tilt bits [1:0] of data
            int tiltBits = (fixedValue >> 8) & 0x03;

            // Profile OK bit [2] of data
            bool profileOk = ((fixedValue >> 10) & 0x01) == 1;

            // Battery voltage from the top batteryBits bits of data
            int batteryMask = (1 << batteryBits) - 1;
            // After the swap, data sits in the high byte, so with 5 battery bits this reads data
            // bits 7:3. Values above 8 also take bits from the transmitId byte.
            int batteryRaw = (fixedValue >> (16 - batteryBits)) & batteryMask;
            // With the defaults, raw 31 gives 10 + 31 × 0.25 = 17.75, so voltages range from 10.0
            // to 17.75.
            double batteryVoltage = System.Math.Round(batteryOffset + (batteryRaw * batteryScale), 2);

            // Decode tilt level
            string tiltLevel;
            switch (tiltBits)
            {
                case 0: tiltLevel = "Tilt ≤ 5°"; break;
                case 1: tiltLevel = "Tilt > 5° and ≤ 10°"; break;
                case 2: tiltLevel = "Tilt > 10° and ≤ 20°"; break;
                case 3: tiltLevel = "Tilt > 20°"; break;
                default: tiltLevel = "Unknown"; break;
            }

            return new Dictionary<string, object>
            {
                { "Battery Voltage", batteryVoltage },
                { "Orientation", orientUp ? "Up" : "Down" },
                { "Depth OK", depthOk ? "Yes" : "No" },
                { "Profile OK", profileOk ? "Yes" : "No" },
                { "Tilt Level", tiltLevel },
                { "Message ID", messageId }
            };
        }
    }
}
