/*
 * Maps PtnthprData to and from the 7-token PTNTHPR body, with each angle followed by its status
 * token.
 */
namespace Calsatra.Core.Nmea.PTNT
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PtnthprDataParser : NMEASentenceParser<PtnthprData>
    {
        protected override TokenList ToTokenList(PtnthprData data)
        {
            var t = new TokenList();
            t.Add(Identifier);
            // Heading is zero-padded to three integer digits, so 5.2 is written as "005.2"; pitch
            // and roll get no padding.
            t.Add("{0:000.0}", data.Heading);
            // The enum is formatted through string.Format, which writes its ToString text.
            t.Add("{0}", data.HeadingStatus);
            t.Add("{0:0.0}", data.Pitch);
            t.Add("{0}", data.PitchStatus);
            t.Add("{0:0.0}", data.Roll);
            t.Add("{0}", data.RollStatus);
            return t;
        }

        protected override PtnthprData ParseTokens(IList<string> tokens)
        {
            var data = new PtnthprData();
            var locale = System.Globalization.CultureInfo.InvariantCulture;

            // Fewer than 7 tokens throws FormatException.
            if (tokens.Count < 7) throw new FormatException();

            data.Heading = double.Parse(tokens[1], locale);
            // The first character is converted by its character code, so "A" maps to the Status
            // value 65. Enum.ToObject does not check that this value is defined, and an empty
            // token makes ToCharArray throw ArgumentOutOfRangeException.
            data.HeadingStatus = (Status)Enum.ToObject(typeof(Status), tokens[2].ToCharArray(0, 1)[0]);

            data.Pitch = double.Parse(tokens[3], locale);
            data.PitchStatus = (Status)Enum.ToObject(typeof(Status), tokens[4].ToCharArray(0, 1)[0]);

            data.Roll = double.Parse(tokens[5], locale);
            data.RollStatus = (Status)Enum.ToObject(typeof(Status), tokens[6].ToCharArray(0, 1)[0]);

            return data;
        }

        public PtnthprDataParser() : base(PtnthprData.IdStr)
        {
        }
    }
}
