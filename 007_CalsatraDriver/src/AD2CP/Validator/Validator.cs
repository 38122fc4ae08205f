/*
 * Checks the [CommandParameter] properties of a command, or of the commands a configuration holds,
 * against rules looked up by command name, command index and parameter name, and fills default
 * values from the same rules. Validate and SetDefaults both walk the object with
 * BBPCommandHelper.BrowsePropertyInfo and use TryGetRule, which reads the names from the
 * attributes and looks up the rule. Validate replaces the stored results at the start of each
 * call, so GetResults only reports the latest run, and concurrent Validate calls on one instance
 * would share that field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// validates commands (or a whole deployment configuration) against a set of rules
    /// indexed by command name, command index and parameter name
    /// </summary>
    public class Validator : IValidator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Validator));

        /// <summary>
        /// Never null after construction: a null dictionary passed in becomes an empty one, which
        /// matches no parameter.
        /// </summary>
        private readonly Dictionary<RuleKey, Rule> rules;
        /// <summary>
        /// Empty until the first Validate; each call then swaps in a new object.
        /// </summary>
        private ValidationResults results = new ValidationResults();

        public Validator(Dictionary<RuleKey, Rule> rules)
        {
            this.rules = rules ?? new Dictionary<RuleKey, Rule>();
        }

        /// <summary>
        /// Validates every parameter of obj (a command, or a configuration holding commands) that has a rule.
        /// A parameter passes when one of the rule's conditions holds; parameters not supported by the
        /// current firmware (Helper.FirmwareVersion) are skipped.
        /// </summary>
        /// <returns>true when no rule failed; the failures are in GetResults()</returns>
        public bool Validate<T>(T obj)
        {
            results = new ValidationResults();
            BBPCommandHelper.BrowsePropertyInfo(obj, (owner, prop, idx) =>
            {
                Rule rule;
                string cmdName;
                string paramName;
                // Skipped when the property has no [CommandParameter], the owner has no
                // [CommandDefinition], or no rule matches the (command, index, parameter) key.
                if (!TryGetRule(owner, prop, idx, out rule, out cmdName, out paramName))
                    return;
                // A rule that has no conditions can never fail.
                if (rule.Conditions == null || rule.Conditions.Count == 0)
                    return;

                var fwVers = (FwVersionAttribute)Attribute.GetCustomAttribute(prop, typeof(FwVersionAttribute), false);
                // A parameter whose FwVersion attribute rejects the current firmware is logged at
                // debug level and not checked.
                if (fwVers != null && !fwVers.IsValid(Helper.FirmwareVersion))
                {
                    log.DebugFormat("Rule {0} for {1}{2}.{3} skipped for firmware {4}", rule.RuleName, cmdName, idx, paramName, Helper.FirmwareVersion);
                    return;
                }

                var value = prop.GetValue(owner, null);
                // A null value passes, and any other value passes when at least one condition
                // accepts it; e.g. with conditions for 1..10 and for 20, the value 20 passes and
                // 15 fails.
                if (value == null || rule.Conditions.Any(condition => condition.Validate(value)))
                    return;

                // Only a rule with level Warning gives a Warning result; any other level gives an
                // Error.
                var warning = rule.Level == ValidationLevel.Warning;
                // The index is printed only when it is above 0, so PLANLIM at index 0 shows as
                // "PLANLIM" and at index 2 as "PLANLIM2"; the conditions are joined with ';', and
                // invariant culture keeps decimal values written with '.'.
                var message = string.Format(CultureInfo.InvariantCulture, "{0}: {1}{2} {3}={4} is not in ({5})",
                    rule.RuleName, cmdName, idx > 0 ? idx.ToString(CultureInfo.InvariantCulture) : "", paramName,
                    value, string.Join(";", rule.Conditions));
                results.Add(new ValidationResult(false, warning ? ResultType.Warning : ResultType.Error, message,
                    paramName, prop.Name, idx, value, rule.Conditions)
                {
                    ClassName = owner.GetType().Name,
                    Warning = warning
                });
            });
            return results.IsValid();
        }

        public ValidationResults GetResults()
        {
            return results;
        }

        /// <summary>
        /// Returns the rule's default value, or null when no rule has this command, index and
        /// parameter.
        /// </summary>
        public object GetDefaultValue(Key key, string commandName, int index, string parameterName)
        {
            Rule rule;
            return rules.TryGetValue(new RuleKey(commandName, index, parameterName), out rule) ? rule.DefaultValue : null;
        }

        /// <summary>
        /// sets the parameters of obj that have a rule to the rule's default value
        /// </summary>
        public void SetDefaults<T>(ref T obj)
        {
            // Overwrites any value already set, but only where the rule's DefaultValue is not
            // null; a default whose type can't be assigned to the property makes SetValue throw.
            BBPCommandHelper.BrowsePropertyInfo(obj, (owner, prop, idx) =>
            {
                Rule rule;
                string cmdName;
                string paramName;
                if (TryGetRule(owner, prop, idx, out rule, out cmdName, out paramName) && rule.DefaultValue != null)
                {
                    prop.SetValue(owner, rule.DefaultValue, null);
                }
            });
        }

        public List<ICondition> GetConditions(string commandName, int index, string parameterName)
        {
            Rule rule;
            // Returns the rule's own list, so changes made by the caller change the rule; a
            // missing rule or null conditions give a new empty list.
            return rules.TryGetValue(new RuleKey(commandName, index, parameterName), out rule) && rule.Conditions != null
                ? rule.Conditions
                : new List<ICondition>();
        }

        private bool TryGetRule(object owner, System.Reflection.PropertyInfo prop, int idx, out Rule rule, out string cmdName, out string paramName)
        {
            rule = null;
            cmdName = null;
            paramName = null;
            var paramAttrib = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
            var attr = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(owner.GetType(), typeof(CommandDefinitionAttribute), false);
            if (paramAttrib == null || attr == null)
                return false;
            cmdName = attr.CommandName;
            paramName = paramAttrib.ParameterName;
            // idx is the array index BrowsePropertyInfo passes; a command that is not in an array
            // gets the index passed down to it, 0 by default.
            return rules.TryGetValue(new RuleKey(cmdName, idx, paramName), out rule);
        }
    }
}
