/*
 * Creates validators for a device key from one RuleManager's rule set. Load, save and merge calls
 * pass straight through to that manager, and CreateValidator hands the rules that apply to the key
 * to a new Validator.
 */
using System.Collections.Generic;
using System.IO;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// creates Validators
    /// </summary>
	public class ValidationFactory: IValidationFactory
	{

        private RuleManager ruleManager = new RuleManager();
        
        
		public ValidationFactory(Stream stream)
		{
            LoadRuleDefinitions(stream);
		}

        public ValidationFactory()
        {
        }

        public void LoadRuleDefinitions(Stream stream)
        {
            ruleManager.LoadRule(stream);
        }

        public void SaveRuleDefinitions(Stream stream)
        {
            ruleManager.SaveRule(stream);
        }

		public void MergeRuleDefinitions(Stream stream)
        {
            ruleManager.MergeRule(stream);
        }

        public void MergeRuleDefinitions(List<Rule> rules)
        {
            ruleManager.MergeRule(rules);
        }

        /// <summary>
        /// When no rule applies, LookupRules returns an empty dictionary, and a validator is still
        /// created.
        /// </summary>
        public IValidator CreateValidator(Key key)
		{
            //try loading rules for key and its variant
            var rules = ruleManager.LookupRules(key);
            return new Validator(rules);
		}
	}
}
