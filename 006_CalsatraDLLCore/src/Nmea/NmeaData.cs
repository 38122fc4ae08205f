/*
 * Base record for every parsed sentence, carrying a fixed identifier and a settable time tag.
 */
using System;

namespace Calsatra.Core.Nmea
{
    using Calsatra.Core.GISTools;

    public class NMEAData
    {
        public NMEAData(string identifier)
        {
            Identifier = identifier;
        }
        public string Identifier { get; private set; }

        public DateTime TimeTag { get; set; }
    }

}
