/*
 * String helpers for NMEA framing. They compute the XOR checksum, validate one at the end of a
 * line, strip $, identifier and checksum from a line, and build a line from its body with an
 * optional checksum and CRLF.
 */
namespace Calsatra.Core.Nmea
{
    using System;
    using System.Linq;

    public static class NMEATools
    {
        public static string CalNmeaChecksum(string s)
        {
            // XORs the UTF-16 code of each character, starting from 0. For "AB" that is 0x41 ^
            // 0x42 = 0x03, formatted "03"; an empty string gives "00".
            var ret = s.Aggregate(0, (current, t) => current ^ t);

            return string.Format("{0:X2}", ret);
        }

        public static bool IsValidChecksumOnNmea(this string s)
        {
            // Lines of four characters or fewer are rejected outright.
            if (s.Length > 4)
            {
                var ast = s.LastIndexOf('*');
                if (ast == -1)
                {
                    return false;
                }

                // ReSharper disable once ConvertIfStatementToReturnStatement
                if (ast == 0)
                {
                    return false;
                }

                // The body between the first character and the last '*' is compared with the two
                // characters after the '*'. For "$AB*03", ast is 3, the body is "AB" and the
                // checksum is "03"; fewer than two characters after the '*' gives false.
                if (ast + 3 <= s.Length && CalNmeaChecksum(s.Substring(1, ast - 1)) == s.Substring(ast + 1, 2))
                {
                    return true;
                }
            }
            return false;
        }

        public static string GetInnerNmeaContent(this string s, string nmeaId)
        {
            // A string shorter than the identifier is returned unchanged.
            if (s.Length < nmeaId.Length)
            {
                return s;
            }

            s = s.TrimEnd('\r', '\n');
            // Drops the $ and the identifier but keeps the comma after it: "$PNORI,4*1A" with id
            // "PNORI" gives ",4".
            s = s.Substring(1 + nmeaId.Length);

            var ast = s.LastIndexOf('*');
            if (ast == -1)
            {
                return s;
            }

            return s.Substring(0, ast);
        }

        /// <summary>
        /// Adds no line ending, unlike ToNmeaWEol below.
        /// </summary>
        public static string ToNmeaWoEol(this string innerNmeaContentWithoutChecksumAndDollar, bool withChecksum)
        {
            return "$" + innerNmeaContentWithoutChecksumAndDollar +
                (withChecksum ? "*" + CalNmeaChecksum(innerNmeaContentWithoutChecksumAndDollar) : "");
        }

        /// <summary>
        /// Same framing plus CRLF; unlike ToNmeaWoEol, this one is not an extension method.
        /// </summary>
        public static string ToNmeaWEol(string innerNmeaContentWithoutChecksumAndDollar, bool withChecksum)
        {
            return "$" + innerNmeaContentWithoutChecksumAndDollar +
                (withChecksum ? "*" + CalNmeaChecksum(innerNmeaContentWithoutChecksumAndDollar) : "") + "\r\n";
        }
    }
}
