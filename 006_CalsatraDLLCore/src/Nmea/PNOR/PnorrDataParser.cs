/*
 * Converts between PnorrData and the 19-token PNORR body. The token layout matches PNORC:
 * ToTokenList and ParseTokens use the same positions, so a change to one must be mirrored in the
 * other.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Core.Nmea.PNOR
{
    public class PnorrDataParser : NMEASentenceParser<PnorrData>
    {
        protected override TokenList ToTokenList(PnorrData data)
        {
            var l = new TokenList();

            l.Add(Identifier);
            // Date then time, as MMddyy and HHmmss tokens; sub-second precision is lost, so
            // 08:05:09.9 goes out as 080509.
            l.Add("{0:MMddyy}", data.UtcTime);
            l.Add("{0:HHmmss}", data.UtcTime);
            l.Add(data.CellNumber);
            // Two decimals through the invariant, NaN-free TokenList culture: 0.005 is written
            // with two places, and NaN as an empty field.
            l.Add("{0:0.00}", data.Velocity1);
            l.Add("{0:0.00}", data.Velocity2);
            l.Add("{0:0.00}", data.Velocity3);
            l.Add("{0:0.00}", data.Velocity4);
            l.Add("{0:0.00}", data.Speed);
            l.Add("{0:0.00}", data.Direction);
            l.Add(data.AmplitudeUnits);
            l.Add(data.Amplitude1);
            l.Add(data.Amplitude2);
            l.Add(data.Amplitude3);
            l.Add(data.Amplitude4);
            // Null correlations are written as empty fields and come back as null on parsing.
            l.Add("{0}", data.Correlation1);
            l.Add("{0}", data.Correlation2);
            l.Add("{0}", data.Correlation3);
            l.Add("{0}", data.Correlation4);

            return l;
        }

        protected override PnorrData ParseTokens(IList<string> tokens)
        {
            var data = new PnorrData();
            var locale = System.Globalization.CultureInfo.InvariantCulture;

            // The identifier counts as token 0, so 19 tokens are the minimum; a shorter line
            // throws FormatException.
            if (tokens.Count < 19) throw new FormatException();

            // Both tokens must be exactly six digits; the two-digit year is read as 2000 plus yy.
            data.UtcTime = TokenTools.ParseDateTime(tokens[1], tokens[2]);
            // Integers use int.Parse with the current culture; doubles use the invariant one.
            data.CellNumber = int.Parse(tokens[3]);
            data.Velocity1 = double.Parse(tokens[4], locale);
            data.Velocity2 = double.Parse(tokens[5], locale);
            data.Velocity3 = double.Parse(tokens[6], locale);
            data.Velocity4 = double.Parse(tokens[7], locale);
            data.Speed = double.Parse(tokens[8], locale);
            data.Direction = double.Parse(tokens[9], locale);
            // Index 10 holds the unit letter and is skipped, so AmplitudeUnits stays "C".
            data.Amplitude1 = int.Parse(tokens[11]);
            data.Amplitude2 = int.Parse(tokens[12]);
            data.Amplitude3 = int.Parse(tokens[13]);
            data.Amplitude4 = int.Parse(tokens[14]);
            // An empty correlation token means null; non-empty text must be an integer.
            data.Correlation1 = string.IsNullOrEmpty(tokens[15]) ? default(int?) : int.Parse(tokens[15]);
            data.Correlation2 = string.IsNullOrEmpty(tokens[16]) ? default(int?) : int.Parse(tokens[16]);
            data.Correlation3 = string.IsNullOrEmpty(tokens[17]) ? default(int?) : int.Parse(tokens[17]);
            data.Correlation4 = string.IsNullOrEmpty(tokens[18]) ? default(int?) : int.Parse(tokens[18]);

            return data;
        }

        public PnorrDataParser() : base(PnorrData.IdStr)
        {
        }
    }
}
