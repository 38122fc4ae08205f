using System;
using System.IO;
using System.Reflection;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Loads the platform-specific (x86 / x64) copy of an assembly from the matching sub-folder beside the program
    /// when it is not found otherwise. Enabled, it hooks the assembly resolution of the application domain.
    /// </summary>
    public static class MultiplatformDllLoader
    {
        private static bool enabled;

        /// <summary>
        /// Skipping an unchanged value keeps the handler from being attached twice, or detached
        /// when it was never attached.
        /// </summary>
        public static bool Enable
        {
            get => enabled;
            set
            {
                if (value == enabled)
                {
                    return;
                }

                enabled = value;
                if (value)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                }
                else
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
                }
            }
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is used, so a request for any version resolves to the single
            // file in x64 or x86.
            var file = Path.Combine(AppContext.BaseDirectory, Environment.Is64BitProcess ? "x64" : "x86", new AssemblyName(args.Name).Name + ".dll");
            // Returning null lets resolution fail or pass to other handlers as usual.
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
