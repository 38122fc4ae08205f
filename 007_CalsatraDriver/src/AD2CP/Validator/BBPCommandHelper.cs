using System;
using System.Collections.Generic;
using System.Reflection;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Reflection helpers to reach the command parameters ([CommandDefinition] classes,
    /// [CommandParameter] properties) of a deployment configuration or of a single command.
    /// </summary>
    public static class BBPCommandHelper
    {
        /// <summary>
        /// identifies a command parameter: the command name (e.g. "PLANLIM") and the parameter name (e.g. "MIAVG")
        /// </summary>
        public class ParameterKey
        {
            public string ClassName { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// the property holding a command parameter and its value
        /// </summary>
        public class ParameterValue
        {
            public PropertyInfo Info { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// Gets the type of a parameter of a command in the deployment configuration.
        /// </summary>
        /// <returns>The type, null if the configuration has no such command or parameter.</returns>
        public static Type GetParameterType(DeploymentConfig config, string commandName, string parameterName, int index)
        {
            // Returns null when the command is missing, the array index is out of range, or the
            // parameter is missing.
            var prop = FindParameter(FindCommand(config, commandName, index), parameterName);
            return prop == null ? null : prop.PropertyType;
        }

        /// <summary>
        /// Gets the value of a parameter of a command in the deployment configuration.
        /// </summary>
        /// <returns>The value, null if the configuration has no such command or parameter.</returns>
        public static object GetParameterValue(DeploymentConfig config, string commandName, string parameterName, int index)
        {
            var command = FindCommand(config, commandName, index);
            var prop = FindParameter(command, parameterName);
            return prop == null ? null : prop.GetValue(command, null);
        }

        /// <summary>
        /// Lists the parameters of a command that hold a value.
        /// </summary>
        /// <param name="command">object of a class with CommandDefinitionAttribute</param>
        /// <param name="idx">command index (the key holds the command name only)</param>
        /// <returns>parameter key (command name, parameter name) and value, null if the object is not a command</returns>
        public static List<KeyValuePair<ParameterKey, ParameterValue>> GetParameterInfo(object command, int idx)
        {
            var attr = command == null ? null : GetCommandDefinition(command.GetType());
            if (attr == null)
            {
                return null;
            }
            var result = new List<KeyValuePair<ParameterKey, ParameterValue>>();
            // Only public properties are scanned. Those without [CommandParameter] and those whose
            // value is null are skipped, so an unset parameter never appears in the list.
            foreach (var prop in command.GetType().GetProperties())
            {
                var paramAttr = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
                var value = paramAttr == null ? null : prop.GetValue(command, null);
                if (value == null)
                {
                    continue;
                }
                result.Add(new KeyValuePair<ParameterKey, ParameterValue>(
                    new ParameterKey { ClassName = attr.CommandName, Name = paramAttr.ParameterName },
                    new ParameterValue { Info = prop, Value = value }));
            }
            return result;
        }

        /// <summary>
        /// Calls the action for each property of each command in obj: obj itself when it is a command,
        /// else the commands (and arrays of commands) it holds; the index of a command is its array index.
        /// </summary>
        /// <param name="obj">a command or a configuration holding commands (e.g. DeploymentConfig)</param>
        /// <param name="action">called with the command object, the property and the command index</param>
        /// <param name="index">index of obj when it is a single command</param>
        public static void BrowsePropertyInfo(object obj, Action<object, PropertyInfo, int> action, int index = 0)
        {
            if (obj == null)
            {
                return;
            }
            var type = obj.GetType();
            // For a command, every public property goes to the action, untagged ones included, and
            // the action must filter. Properties that hold other commands are not searched
            // further.
            if (GetCommandDefinition(type) != null)
            {
                foreach (var prop in type.GetProperties())
                {
                    action(obj, prop, index);
                }
                return;
            }
            foreach (var prop in type.GetProperties())
            {
                // Indexer properties are skipped because GetValue without index arguments throws
                // on them.
                if (prop.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var value = prop.GetValue(obj, null);
                var array = value as Array;
                if (array != null)
                {
                    // Only one array level is searched. Null elements and elements that are not
                    // commands are skipped, and each command gets its array position as its index.
                    for (var i = 0; i < array.Length; i++)
                    {
                        var item = array.GetValue(i);
                        if (item != null && GetCommandDefinition(item.GetType()) != null)
                        {
                            BrowsePropertyInfo(item, action, i);
                        }
                    }
                }
                else if (value != null && GetCommandDefinition(value.GetType()) != null)
                {
                    // A command held in a single property gets the caller's index, which is 0 by
                    // default.
                    BrowsePropertyInfo(value, action, index);
                }
            }
        }

        private static CommandDefinitionAttribute GetCommandDefinition(Type type)
        {
            // Inherit is false, so an attribute declared only on a base class is not found.
            return (CommandDefinitionAttribute)Attribute.GetCustomAttribute(type, typeof(CommandDefinitionAttribute), false);
        }

        /// <summary>
        /// finds the command object (array element at index for arrays) named commandName in the configuration
        /// </summary>
        private static object FindCommand(DeploymentConfig config, string commandName, int index)
        {
            if (config == null)
            {
                return null;
            }
            foreach (var prop in config.GetType().GetProperties())
            {
                // Array properties are matched by their element type. The first property whose
                // command name matches wins.
                var type = prop.PropertyType.IsArray ? prop.PropertyType.GetElementType() : prop.PropertyType;
                var attr = GetCommandDefinition(type);
                if (attr == null || attr.CommandName != commandName)
                {
                    continue;
                }
                var value = prop.GetValue(config, null);
                var array = value as Array;
                if (array == null)
                {
                    // A single command ignores index and may come back null.
                    return value;
                }
                // An out-of-range index returns null instead of throwing; for example, length 3
                // with index 3 gives null.
                return index >= 0 && index < array.Length ? array.GetValue(index) : null;
            }
            return null;
        }

        private static PropertyInfo FindParameter(object command, string parameterName)
        {
            if (command == null)
            {
                return null;
            }
            foreach (var prop in command.GetType().GetProperties())
            {
                var paramAttr = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
                // Names must match exactly, with case counted, and the first tagged property found
                // is returned.
                if (paramAttr != null && paramAttr.ParameterName == parameterName)
                {
                    return prop;
                }
            }
            return null;
        }
    }
}
