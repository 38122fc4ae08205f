/*
 * Defines a validation rule for one command parameter under a device key, plus the key that
 * indexes rules by command, index and parameter name. Rule equality ignores the default value and
 * the conditions. Because of that, RuleManager.MergeRule replaces a stored rule with an incoming
 * one that differs only in those.
 */
using System;
using System.Collections.Generic;
namespace Calsatra.Driver.AD2CP.Validator
{
    public class Rule:IEquatable<Rule>
    {
        public Key Key { get; set; }
        public string RuleName { get; set; }
        public ValidationLevel Level { get; set; }
        public object DefaultValue { get; set; }
        public string CommandName { get; set; }
        public int Index { get; set; }
        public string ParameterName { get; set; }
        public List<ICondition> Conditions { get; set; }

        public Rule()
        {
        }

        public Rule(Key key, string ruleName, ValidationLevel level, object defaultValue, string commandName, int index, string parameterName, List<ICondition> conditions)
        {
            this.Key = key;
            this.RuleName = ruleName;
            this.Level = level;
            this.DefaultValue = defaultValue;
            this.CommandName = commandName;
            this.Index = index;
            this.ParameterName = parameterName;
            this.Conditions = conditions;
        }

        public bool Equals(Rule other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Key equality itself ignores Product, so rules for different products with otherwise
            // equal fields are equal here. Key must be non-null.
            return this.Key.Equals(other.Key) && 
                   this.RuleName == other.RuleName && 
                this.Level == other.Level &&
                this.CommandName == other.CommandName &&
                this.Index == other.Index &&
                this.ParameterName == other.ParameterName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((Rule)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields Equals compares, so equal rules hash alike; a null Key
                // throws here.
                var hashCode = Key.GetHashCode();
                hashCode = (hashCode * 397) ^ (RuleName != null ? RuleName.GetHashCode() : 0);
                hashCode = hashCode ^ (Level.GetHashCode());
                hashCode = hashCode ^ (CommandName != null ? CommandName.GetHashCode() : 0);
                hashCode = hashCode ^ (Index.GetHashCode());
                hashCode = hashCode ^ (ParameterName != null ? ParameterName.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(Rule rule1, Rule rule2)
        {
            // Two nulls are equal and one null is unequal; the casts to object keep this operator
            // from calling itself.
            if (((object)rule1 == null) || ((object)rule2 == null))
            {
                return Object.Equals(rule1, rule2);
            }

            return rule1.Equals(rule2);
        }

        public static bool operator !=(Rule rule1, Rule rule2)
        {
            return !(rule1 == rule2);
        }
    }

    /// <summary>
    /// Used as the dictionary key for LookupRules results. Equals is not overridden, so equality is
    /// the default struct comparison of all three fields, which agrees with this hash.
    /// </summary>
    public struct RuleKey
    {
        public readonly string CommandName;
        public readonly string ParameterName;
        public readonly int Index;

        public RuleKey(string cmdName, int index, string paraName)
        {
            CommandName = cmdName;
            Index = index;
            ParameterName = paraName;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name counts as 0, so a key with no command and no parameter hashes from
                // the index alone. Names are combined first and the index is XORed in last.
                var hashCode = (CommandName != null ? CommandName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ParameterName != null ? ParameterName.GetHashCode() : 0);
                hashCode = hashCode ^ (Index.GetHashCode());
                return hashCode;
            }
        }
    }
}
