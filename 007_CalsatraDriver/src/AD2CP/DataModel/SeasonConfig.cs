/*
 * Holds up to three seasons for the SEASON command, each with an enable flag and start and end
 * times.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{    
    [Serializable]
    [CommandDefinition("SEASON", CommandSyntaxType.Prefix)]
    public class SeasonConfig
    {
        /// <summary>
        /// Leaves every enable false and sets each season's start equal to its end at 1 January of
        /// successive years. Made in year Y, season 1 falls on 1 Jan Y, season 2 on 1 Jan Y+1 and
        /// season 3 on 1 Jan Y+2. The year comes from UtcNow, but the values have DateTimeKind
        /// Unspecified.
        /// </summary>
        public SeasonConfig()
        {
            var start = new DateTime(DateTime.UtcNow.Year, 1, 1, 0, 0, 0);
            Start1 = start;
            Start2 = start.AddYears(1);
            Start3 = start.AddYears(2);
            End1 = start;
            End2 = start.AddYears(1);
            End3 = start.AddYears(2);
        }
        [CommandParameter("EN")]
        public bool Enable1 { get; set; }

        [CommandParameter("EN2")]
        public bool Enable2 { get; set; }

        [CommandParameter("EN3")]
        public bool Enable3 { get; set; }

        [CommandParameter("START1")]
        public DateTime Start1 { get; set; }

        [CommandParameter("END1")]
        public DateTime End1 { get; set; }

        [CommandParameter("START2")]
        public DateTime Start2 { get; set; }

        [CommandParameter("END2")]
        public DateTime End2 { get; set; }

        [CommandParameter("START3")]
        public DateTime Start3 { get; set; }

        [CommandParameter("END3")]
        public DateTime End3 { get; set; }
    }
}
