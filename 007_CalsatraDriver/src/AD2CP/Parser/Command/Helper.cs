/*
 * Reflects over configuration classes marked with CommandDefinitionAttribute to decide which of
 * their properties take part in commands, and fills such objects from parsed command lines.
 * Process-wide static settings (FirmwareVersion, SecVersion and two skip flags) steer every
 * decision, so FirmwareVersion must have a non-zero major or minor before AnalyzeBBPConfiguration,
 * Parse or IsSupported is called. AnalyzeBBPConfiguration is the shared walk: it calls the command
 * callback once, then the parameter callback once per qualifying property, and CommandBuilder and
 * Parse put their logic in those callbacks. The remaining methods classify a firmware version by
 * the thousand-range of its major number.
 */
using System;
using System.Reflection;
using Calsatra.Core.Common;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    /// <summary>
    /// Extensions and utility to BBPConfiguration or classes with BBPConfigurationAttribute.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The default "0.0" counts as unset, and the checks below throw ArgumentException while
        /// both major and minor are zero.
        /// </summary>
        public static Version FirmwareVersion { get; set; } = new Version("0.0");
        /// <summary>
        /// Properties whose SecVersionAttribute asks for a higher version than this are left out.
        /// With the default "0.0", any property that requires more than 0.0 is skipped.
        /// </summary>
        public static Version SecVersion { get; set; } = new Version("0.0");

        public static bool SkipFwMinor { get; set;} = false;
        public static bool SkipAnalog2 { get; set; } = false;

        public static T Parse<T>(CommandLine line)
        {
            return (T) Parse(typeof (T), line);
        }

        public static object Parse(Type dataType, CommandLine line)
        {
            // Needs a public parameterless constructor. Parameters absent from the line keep the
            // new instance's defaults.
            var ret = Activator.CreateInstance(dataType);
            AnalyzeBBPConfiguration(dataType, attr =>
                {
                    // BaseCommandName strips one GET/SET prefix or suffix, so a line named
                    // "GETPLAN" matches a definition whose CommandName is "PLAN".
                    if (attr.CommandName != line.BaseCommandName)
                        throw new ArgumentException("Command name does not match input string");
                },
                (prop, attr) =>
                {

                        if (line.Params.ContainsKey(attr.ParameterName))
                        {
                            prop.SetValue(ret, CommandLineParamValueSerializer.Parse(line.Params[attr.ParameterName], prop.PropertyType));
                        }
                    
                }
            );
            // When the type-level firmware check fails, neither callback runs: the name is not
            // checked and the instance comes back unfilled.
            return ret;
        }

        /// <summary>
        /// Check if given data type is supported by current firmware version.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static bool IsSupported<T>()
        {
            var type = typeof (T);
            var cmdAttr = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(type, typeof(CommandDefinitionAttribute), false);

            if (cmdAttr == null)
                throw new ArgumentException("Unable to parse data objects that does not have CommandDefinitionAttribute.");


            if (FirmwareVersion.Major == 0 && FirmwareVersion.Minor == 0)
                throw new ArgumentException("Unable to parse data objects. Firmware version info missing.");

            var fwAttr = (FwVersionAttribute)Attribute.GetCustomAttribute(type, typeof(FwVersionAttribute), false);

            // Unlike AnalyzeBBPConfiguration, this returns the type-level firmware check as a
            // result instead of silently skipping. A type with no FwVersionAttribute counts as
            // supported.
            return fwAttr == null || fwAttr.IsValid(FirmwareVersion);
        }

        /// <summary>
        /// Execute action for each relevant attributes.
        /// </summary>
        public static void AnalyzeBBPConfiguration<T>(Action<CommandDefinitionAttribute> cmdAction, Action<PropertyInfo, CommandParameterAttribute> paramAction)
        {
            
            AnalyzeBBPConfiguration(typeof (T), cmdAction, paramAction);
        }

        public static void AnalyzeBBPConfiguration(Type objType, Action<CommandDefinitionAttribute> cmdAction, Action<PropertyInfo, CommandParameterAttribute> paramAction)
        {
            var cmdAttr = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(objType, typeof(CommandDefinitionAttribute), false);

            if (cmdAttr == null)
                throw new ArgumentException("Unable to parse data objects that does not have CommandDefinitionAttribute.");


            if (FirmwareVersion.Major == 0 && FirmwareVersion.Minor == 0)
                throw new ArgumentException("Unable to parse data objects. Firmware version info missing.");

            var fwAttr = (FwVersionAttribute)Attribute.GetCustomAttribute(objType, typeof(FwVersionAttribute), false);
            // A type that is not valid for the current firmware returns before either callback
            // runs, so callers that create their result inside cmdAction are left with null.
            if (fwAttr != null && !fwAttr.IsValid(FirmwareVersion))
                return;


            cmdAction(cmdAttr);

            // GetProperties supplies the public properties, and callbacks run in the order
            // reflection returns them.
            foreach (var prop in objType.GetProperties())
            {
                var paramAttr = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
                fwAttr = (FwVersionAttribute)Attribute.GetCustomAttribute(prop, typeof(FwVersionAttribute), false);
                if (fwAttr == null || fwAttr.IsValid(FirmwareVersion))
                {
                    var secAttr = (SecVersionAttribute)Attribute.GetCustomAttribute(prop, typeof(SecVersionAttribute), false);
                    // A property passes only if its firmware attribute accepts FirmwareVersion,
                    // its SecVersion requirement does not exceed SecVersion, and it carries
                    // CommandParameterAttribute. It must also not be FWMINOR or ANALOG2 while the
                    // matching skip flag is set.
                    if (secAttr == null || !(secAttr.SecVersion > SecVersion))
                    {
                        if (paramAttr != null)
                        {
                            if (paramAttr.ParameterName != "FWMINOR" || SkipFwMinor == false)
                            {
                                if (paramAttr.ParameterName != "ANALOG2" || SkipAnalog2 == false)
                                {
                                    paramAction(prop, paramAttr);
                                }
                            }
                        }
                                
                    }
                }
            }
        }

        public static bool IsNlrFirmwareVersion(Version firmwareVersion)
        {
            // The ranges are half-open by major number: 1500 falls here, 2000 does not.
            return (firmwareVersion.Major >= 1000 && firmwareVersion.Major < 2000);
        }

        public static bool IsSignatureFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 2000 && firmwareVersion.Major < 3000);
        }

        public static bool IsBottomtrackFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 3000 && firmwareVersion.Major < 4000);
        }

        public static bool IsDvlFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 4000 && firmwareVersion.Major < 5000);
        }

        public static bool IsIceFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 7000 && firmwareVersion.Major < 8000);
        }

        public static bool IsEcoFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 8000 && firmwareVersion.Major < 9000);
        }

        public static bool IsAwacFirmwareVersion(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 9000 && firmwareVersion.Major < 10000);
        }

        public static bool IsLcAdcpFirmware(Version firmwareVersion)
        {
            return (firmwareVersion.Major >= 10000 && firmwareVersion.Major < 11000);
        }

        public static bool IsSignature(Version firmwareVersion)
        {
            // True for majors 2000–3999 and 7000–7999; for example, 3120 counts and 4120 does not.
            return IsSignatureFirmwareVersion(firmwareVersion) || IsBottomtrackFirmwareVersion(firmwareVersion) || IsIceFirmwareVersion(firmwareVersion);
        }

        public static bool IsEco(Version firmwareVersion)
        {
            return IsEcoFirmwareVersion(firmwareVersion);
        }
    }
}
