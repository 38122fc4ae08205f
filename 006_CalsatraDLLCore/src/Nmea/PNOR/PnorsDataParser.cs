/*
 * Maps PnorsData to and from the 14-token PNORS body, identifier first. The error and status codes
 * travel as two-digit hex text and the measurements at fixed decimal precision.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Core.Nmea.PNOR
{
    public class PnorsDataParser : NMEASentenceParser<PnorsData>
    {
        protected override TokenList ToTokenList(PnorsData data)
        {
            var l = new TokenList();

            l.Add(Identifier);
            l.Add("{0:MMddyy}", data.UtcTime);
            l.Add("{0:HHmmss}", data.UtcTime);
            // X2 writes a byte as two uppercase hex digits, so 10 becomes "0A"; ParseTokens reads
            // it back with base 16.
            l.Add("{0:X2}", data.ErrorCode);
            l.Add("{0:X2}", data.StatusCode);
            l.Add("{0:0.0}", data.BatteryVoltage);
            l.Add("{0:0.0}", data.SoundSpeed);
            l.Add("{0:0.0}", data.Heading);
            l.Add("{0:0.0}", data.Pitch);
            l.Add("{0:0.0}", data.Roll);
            // Pressure keeps three decimals, while the other measurements keep one.
            l.Add("{0:0.000}", data.Pressure);
            l.Add("{0:0.0}", data.Temperature);
            // A null input formats as an empty field, which parsing turns back into null.
            l.Add("{0}", data.AnalogInput1);
            l.Add("{0}", data.AnalogInput2);

            return l;
        }

        protected override PnorsData ParseTokens(IList<string> tokens)
        {
            var data = new PnorsData();
            var locale = System.Globalization.CultureInfo.InvariantCulture;

            // Fewer than 14 tokens throws FormatException; extra tokens are ignored.
            if (tokens.Count < 14) throw new FormatException();

            data.UtcTime = TokenTools.ParseDateTime(tokens[1], tokens[2]);
            // Base-16 conversion turns "0A" into 10, throws FormatException on non-hex text, and
            // throws OverflowException above FF.
            data.ErrorCode= Convert.ToByte(tokens[3], 16);
            data.StatusCode= Convert.ToByte(tokens[4], 16);
            data.BatteryVoltage = double.Parse(tokens[5], locale);
            data.SoundSpeed= double.Parse(tokens[6], locale);
            data.Heading= double.Parse(tokens[7], locale);
            data.Pitch= double.Parse(tokens[8], locale);
            data.Roll= double.Parse(tokens[9], locale);
            data.Pressure= double.Parse(tokens[10], locale);
            data.Temperature= double.Parse(tokens[11], locale);
            // An empty token means no reading and gives null.
            data.AnalogInput1 = string.IsNullOrEmpty(tokens[12]) ? default(int?) : int.Parse(tokens[12]);
            data.AnalogInput2 = string.IsNullOrEmpty(tokens[13]) ? default(int?) : int.Parse(tokens[13]);

            return data;
        }

        public PnorsDataParser() : base(PnorsData.IdStr)
        {
        }
    }
}
