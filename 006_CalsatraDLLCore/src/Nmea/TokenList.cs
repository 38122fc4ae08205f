/*
 * A list of string fields that formats numbers through one culture and joins them with commas. By
 * default it uses a shared invariant culture whose NaN symbol is empty, so NaN values become empty
 * fields instead of "NaN".
 */
namespace Calsatra.Core.Nmea
{
    using System.Collections.Generic;
    using System.Globalization;

    public class TokenList : List<string>
    {
     
        private static CultureInfo _invariantCultureInfoNoNan;

        static bool InitCulture()
        {
            // Passing false ignores user overrides, giving a writable invariant culture whose NaN
            // symbol can be changed.
            _invariantCultureInfoNoNan = new CultureInfo("", false);
            // ReSharper disable once PossibleNullReferenceException
            _invariantCultureInfoNoNan.NumberFormat.NaNSymbol = string.Empty;
            return true;
        }

        /// <summary>
        /// This initializer runs the culture setup during static initialization, before any
        /// constructor reads _invariantCultureInfoNoNan.
        /// </summary>
        private static readonly bool Init = InitCulture();

        public TokenList(CultureInfo c = null)
        {
            cultureInfo = c ?? _invariantCultureInfoNoNan;
        }

        private readonly CultureInfo cultureInfo;

        public void Add(int token) => base.Add(token.ToString(cultureInfo));

        /// <summary>
        /// Enum tokens are written by name via ToString, not through the culture.
        /// </summary>
        public void Add(System.Enum token) => base.Add(token.ToString());

        public void Add(string token = "") => base.Add(token);

        /// <summary>
        /// Null arguments format as empty text, which is how optional values become empty fields.
        /// </summary>
        public void Add(string format, params object[] args) => base.Add(string.Format(cultureInfo, format, args));

        public override string ToString()
        {
            return string.Join(",", this);
        }
        
    }
}
