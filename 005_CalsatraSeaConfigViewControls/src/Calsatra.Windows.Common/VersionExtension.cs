using System;

namespace Calsatra.Windows.Common
{
    public static class VersionExtension
    {
        /// <summary>The short form of a version for messages: "Major.Minor" (a firmware version such as 2210.3).</summary>
        public static string ToString_(this Version version)
        {
            return version == null ? string.Empty : version.ToString(2);
        }
    }
}
