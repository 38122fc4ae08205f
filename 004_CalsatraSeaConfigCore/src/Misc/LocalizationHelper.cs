/*
 * Looks up a localized string by key through WPFLocalizeExtension's LocExtension.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    using WPFLocalizeExtension.Extensions;

    public static class LocalizationHelper
    {
        public static string GetValue(string key)
        {
            return LocExtension.GetLocalizedValue<string>(key, null, null);
        }
    }
}
