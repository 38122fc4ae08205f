using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Firmware versions a command or parameter exists in. The spec is a comma separated list; each entry is either
    /// the minimum version of one firmware family (family = major / 1000: 1xxx NLR-DVL, 2xxx Signature, 3xxx BT,
    /// 4xxx DVL, 7xxx Ice, 8xxx Eco, 9xxx AWAC, 10xxx LC-ADCP), or a closed range "min-max".
    /// A firmware of a family that is not listed is not supported.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class FwVersionAttribute : Attribute
    {
        private readonly List<Version> minimums = new List<Version>();
        private readonly List<Tuple<Version, Version>> ranges = new List<Tuple<Version, Version>>();

        public FwVersionAttribute(string spec)
        {
            // Empty entries from doubled or trailing commas are skipped. An empty spec gives no
            // entries, so IsValid then always returns false.
            foreach (var entry in spec.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Exactly one '-' makes a range. An entry with two or more dashes goes to
                // ParseVersion whole and throws.
                var parts = entry.Split('-');
                if (parts.Length == 2)
                    ranges.Add(Tuple.Create(ParseVersion(parts[0]), ParseVersion(parts[1])));
                else
                    minimums.Add(ParseVersion(entry));
            }
        }

        private static Version ParseVersion(string s)
        {
            s = s.Trim();
            // Turns a bare "4000" into "4000.0", because Version.Parse needs at least a major and
            // a minor part.
            if (!s.Contains("."))
                s += ".0";
            return Version.Parse(s);
        }

        private static int Family(Version v)
        {
            // For example, 2185 gives family 2 and 10000 gives family 10.
            return v.Major / 1000;
        }

        public bool IsValid(Version firmware)
        {
            // Ranges are checked first and match regardless of family. After that, only the first
            // minimum in the firmware's family decides, so a later minimum of the same family is
            // never consulted.
            foreach (var range in ranges)
            {
                // The comparison uses System.Version, so 4040.0.1 is above a maximum of 4040.0 and
                // falls outside that range.
                if (firmware >= range.Item1 && firmware <= range.Item2)
                    return true;
            }
            foreach (var min in minimums)
            {
                if (Family(min) == Family(firmware))
                    return firmware >= min;
            }
            return false;
        }
    }
}
