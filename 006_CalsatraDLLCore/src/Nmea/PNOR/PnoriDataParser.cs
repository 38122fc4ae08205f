/*
 * Maps PnoriData to and from the 8-token PNORI body, identifier first, writing and reading each
 * field at the same position.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Core.Nmea.PNOR
{
    using Calsatra.Core.GISTools;

    public class PnoriDataParser : NMEASentenceParser<PnoriData>
    {
        protected override TokenList ToTokenList(PnoriData data)
        {
            var l = new TokenList();

            l.Add(Identifier);
            l.Add(data.InstrumentType);
            l.Add(data.HeadId);
            l.Add(data.NumberOfBeams);
            l.Add(data.NumberOfCells);
            // Blanking and cell size get one decimal, so 1.24 is written as "1.2".
            l.Add("{0:0.0}", data.Blanking);
            l.Add("{0:0.0}", data.CellSize);
            l.Add(data.CoordinateSystem);

            return l;
        }

        protected override PnoriData ParseTokens(IList<string> tokens)
        {
            var data = new PnoriData();
            var locale = System.Globalization.CultureInfo.InvariantCulture;

            // At least 8 tokens are needed; extra tokens are ignored.
            if (tokens.Count < 8) throw new FormatException();

            data.InstrumentType= int.Parse(tokens[1]);
            // Kept as raw text, so an empty field gives an empty HeadId rather than an error.
            data.HeadId= tokens[2];
            data.NumberOfBeams = int.Parse(tokens[3]);
            data.NumberOfCells = int.Parse(tokens[4]);
            data.Blanking = double.Parse(tokens[5], locale);
            data.CellSize = double.Parse(tokens[6], locale);
            // Unlike the other integers here, this one is parsed with the invariant culture.
            data.CoordinateSystem = int.Parse(tokens[7], locale);

            return data;
        }

        public PnoriDataParser() : base(PnoriData.IdStr)
        {
        }
    }
}
