using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// used to manage set of rules
    /// </summary>
	public class RuleManager
	{
        /// <summary>
        /// gets the list of rules
        /// </summary>
        /// <value>The rules.</value>
        public List<Rule> Rules { get { return rules; } }
        private List<Rule> rules = new List<Rule>();
        /// <summary>
        /// Cache of each key's rules, filled lazily by LookupRules. Every change to rules must
        /// clear it.
        /// </summary>
        private Dictionary<Key, Dictionary<RuleKey, Rule>> rulesDict = new Dictionary<Key, Dictionary<RuleKey, Rule>>();

        public RuleManager()
		{
		}

		public RuleManager(Stream stream)
		{
            LoadRule(stream);
		}

        public void LoadRule(Stream stream)
        {
            // Disposing the reader also closes the caller's stream.
            using (var sr = new StreamReader(stream))
            {
                rules = RulesSerializer.Deserialize(sr);
            }
            // Loading replaces all rules, so the cache is cleared for lookups to rebuild it.
            rulesDict.Clear();
        }

        public async Task LoadRuleAsync(Stream stream)
        {
            await Task.Run(() => LoadRule(stream));
        }

        public void SaveRule(Stream stream)
        {
            // Disposing the writer also closes the caller's stream.
            using (var sw = new StreamWriter(stream))
            {
                RulesSerializer.Serialize(sw, rules);
            }
        }

        /// <summary>
        /// Merge the specified rule stream by updating existing rules and adding new ones
        /// </summary>
        /// <param name="stream">Stream.</param>
		public void MergeRule(Stream stream)
		{
            List<Rule> newrules;
            using (var sr = new StreamReader(stream))
            {
                newrules = RulesSerializer.Deserialize(sr);
            }
            MergeRule(newrules);
        }

        public void MergeRule(List<Rule> newrules)
        {
            // A null list leaves both the rules and the cache unchanged.
            if (newrules == null) return;
            foreach (var newRule in newrules)
            {
                // Matches go by Rule.Equals. A match is replaced in place and keeps its position,
                // which matters because LookupRules keeps the first rule per RuleKey.
                var index = rules.FindIndex(item => item.Equals(newRule));
                if (index > -1) //Found rule => must replace it
                {
                    rules[index] = newRule;
                }
                else
                {
                    rules.Add(newRule);
                }
            }
            rulesDict.Clear();
        }

        /// <summary>
        /// return dictionary of rules indexed by rule key
        /// </summary>
        /// <returns></returns>
        public Dictionary<RuleKey, Rule> LookupRules(Key key)
        {
            //If there is no rules set for a given product
            //try loading them and create the rules dictionnary
            if(!rulesDict.ContainsKey(key))
            {
                rulesDict.Add(key, new Dictionary<RuleKey, Rule>());
                foreach (var rule in rules)
                {
                    // When several rules share command, index and parameter for this key, only the
                    // first in the list is used.
                    var ruleKey = new RuleKey(rule.CommandName, rule.Index, rule.ParameterName);
                    //If the rule applies to the given key and it has not been added to the dictionnary
                    if (rule.Key.IsValidFor(key) && !rulesDict[key].ContainsKey(ruleKey))
                    {
                        rulesDict[key].Add(ruleKey, rule);
                    }
                }
                //If rules are not available for the given product, remove it from the dict
                if (rulesDict[key].Count == 0)
                {
                    rulesDict.Remove(key);
                    return new Dictionary<RuleKey, Rule>();
                }
            }
            // This is the cached dictionary itself, so changes made by the caller alter the cache.
            return rulesDict[key];
        }

		/// <summary>
        /// Determines whether rules exists for the specified key.
		/// </summary>
		/// <returns><c>true</c> if rules exists; otherwise, <c>false</c>.</returns>
		/// <param name="key">Key.</param>
        public bool HasRules(Key key)
        {
            return LookupRules(key).Count != 0;
        }

		/// <summary>
        /// Gets the conditions for a given key.
		/// </summary>
		/// <returns>The conditions.</returns>
		/// <param name="key">Key.</param>
		/// <param name="ruleKey">Rule key.</param>
        public List<ICondition> GetConditions(Key key, RuleKey ruleKey)
        {
            var rules = LookupRules(key);
            if (rules.ContainsKey(ruleKey))
            {
                // This returns the rule's own list, not a copy.
                return rules[ruleKey].Conditions;
            }
            return new List<ICondition>();
        }

        public List<ICondition> GetConditions(Key key, string parameterName, string commandName, int index)
        {
            // The argument order differs from the RuleKey constructor.
            return GetConditions(key, new RuleKey(commandName, index, parameterName));
        }

        /// <summary>
        /// Gives every command parameter that has a rule for this key the rule's DefaultValue and
        /// leaves the others as they are. index applies only when obj is itself a command.
        /// </summary>
        public void SetDefaults<T>(ref T obj, Key key, int index)
        {
            var rulesForKey = LookupRules(key);
            BBPCommandHelper.BrowsePropertyInfo(
                obj,
                (ob, prop, idx) =>
                {
                    var paramAttrib = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
                    if (paramAttrib == null) return;
                    var attr = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(ob.GetType(), typeof(CommandDefinitionAttribute), false);
                    if (attr == null) return;
                    string cmdName = attr.CommandName;
                    
                    var ruleKey = new RuleKey(cmdName, idx, paramAttrib.ParameterName);
                    if (!rulesForKey.ContainsKey(ruleKey)) return;
                    var rule = rulesForKey[ruleKey];
                    
                    // Reflection throws if DefaultValue cannot be assigned to the property's type.
                    prop.SetValue(ob, rule.DefaultValue, null);
                },
                index);
        }
	}
}
