// Replacement for WPFLocalizeExtension (not served by the registry): LocExtension.GetLocalizedValue looks the key up in the running program's resources.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        private const string DefaultDictionary = "Resources";

        /// <summary>
        /// The value of <paramref name="key"/> ("Key", "Dictionary:Key" or "Assembly:Dictionary:Key") in the resources
        /// (.resources) of the running program, or of the named assembly; default(T) when there is none. The target (a
        /// DependencyObject in the library) is not used.
        /// </summary>
        public static T GetLocalizedValue<T>(string key, CultureInfo culture, object target)
        {
            if (string.IsNullOrEmpty(key))
            {
                return default(T);
            }

            var parts = key.Split(':');
            var assembly = Assembly.GetEntryAssembly();
            var dictionary = DefaultDictionary;
            if (parts.Length == 3)
            {
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]) ?? assembly;
            }

            if (parts.Length >= 2)
            {
                dictionary = parts[parts.Length - 2];
            }

            var name = parts[parts.Length - 1];
            if (assembly == null)
            {
                return default(T);
            }

            foreach (var resource in assembly.GetManifestResourceNames())
            {
                if (!resource.EndsWith("." + dictionary + ".resources", StringComparison.Ordinal) && resource != dictionary + ".resources")
                {
                    continue;
                }

                var manager = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                var value = manager.GetObject(name, culture ?? CultureInfo.CurrentUICulture);
                if (value is T)
                {
                    return (T)value;
                }

                if (value != null)
                {
                    return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
            }

            return default(T);
        }
    }
}
