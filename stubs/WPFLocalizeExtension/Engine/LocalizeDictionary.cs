// Replacement for WPFLocalizeExtension (not served by the registry): LocalizeDictionary.Instance.Culture, the culture the texts are looked up in.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Unlike the library, setting Culture here refreshes no bound texts.
    /// </summary>
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        public static LocalizeDictionary Instance => instance;

        /// <summary>The culture of the texts; the user interface culture unless set.</summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
