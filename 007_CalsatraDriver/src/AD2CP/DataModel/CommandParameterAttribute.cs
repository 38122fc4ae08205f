using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Names the BBP command parameter (the KEY of KEY=VALUE) a property is read from and written to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CommandParameterAttribute : Attribute
    {
        /// <summary>
        /// The name is stored as given, with no trimming or case change.
        /// </summary>
        public CommandParameterAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
