using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Minimum SEC (network co-processor) firmware version a parameter needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SecVersionAttribute : Attribute
    {
        /// <summary>
        /// new Version throws for null, for text without at least major.minor, or for non-numeric
        /// parts; this surfaces when the attribute is read by reflection.
        /// </summary>
        public SecVersionAttribute(string version)
        {
            SecVersion = new Version(version);
        }

        public Version SecVersion { get; private set; }
    }
}
