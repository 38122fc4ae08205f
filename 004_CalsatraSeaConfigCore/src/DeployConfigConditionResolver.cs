/*
 * Resolves validation limits for deployment parameters that callers name with a lambda such as ()
 * => cfg.Prop. Each lookup turns the lambda into a rule key built from the property's command and
 * parameter attributes plus this resolver's index. It then asks the rule manager for the
 * conditions that match that rule key under the instrument key. Callers can narrow limits at run
 * time with PutDynamicRange or UpdateDynamicRange. GetRange and GetValues then intersect or filter
 * the stored limits with those narrowed ranges, so custom ranges must be set before the reads that
 * should see them.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Validator;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Calsatra.SeaConfig.Core
{
    public class DeployConfigConditionResolver
    {

        private RuleManager ruleManager;
        private Key key;
        /// <summary>
        /// Instance index placed in every rule key, so one resolver addresses only one indexed
        /// instance of each command.
        /// </summary>
        private int index;

        /// <summary>
        /// Caller-supplied narrowing ranges, one per rule key. Each value is the
        /// GenericRange&lt;T&gt; of that parameter's type, stored under the non-generic interface
        /// and cast back with the same T on read.
        /// </summary>
        private Dictionary<RuleKey, IGenericRange> CustomRanges = new Dictionary<RuleKey, IGenericRange>();

        public DeployConfigConditionResolver(RuleManager ruleManager, Calsatra.Driver.AD2CP.Validator.Key key, int index = 0)
        {
            this.ruleManager = ruleManager;        
            this.key = key;
            this.index = index;
        }


        /// <summary>
        /// Maps a property-access lambda to the rule key the rule manager is indexed by. It throws
        /// ArgumentException when the property lacks either required attribute.
        /// </summary>
        private RuleKey GetRuleKey<T>(Expression<Func<T>> parameterlamda) where T : IComparable<T>
        {
            var lambdaBody = parameterlamda.Body;
            MemberExpression memExp = null;
            // When the compiler wraps the property access in a conversion node, the member access
            // is that node's operand.
            if (lambdaBody.NodeType == ExpressionType.Convert)
            {
                memExp = ((UnaryExpression)lambdaBody).Operand as MemberExpression;
            }
            else
            {
                memExp = lambdaBody as MemberExpression;
            }
            
            var propInfo = memExp.Member as PropertyInfo;

            // The property's declaring type must carry the command attribute, and its command name
            // becomes the rule's command name.
            CommandDefinitionAttribute commandDefinitionAttribute = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(propInfo.DeclaringType, typeof(CommandDefinitionAttribute), false);

            if (commandDefinitionAttribute == null)
            {
                throw new ArgumentException("lamda does not contain parameter of DeployConfig ");
            }

            CommandParameterAttribute commandParameterAttribute = (CommandParameterAttribute)Attribute.GetCustomAttribute(propInfo, typeof(CommandParameterAttribute), false);

            if (commandParameterAttribute == null)
            {
                throw new ArgumentException("lamda does not contain parameter of DeployConfig ");
            }

            // Example: a property with parameter name "P", declared on a type with command name
            // "C", on a resolver built with index 2, gives RuleKey("C", 2, "P").
            return new RuleKey(commandDefinitionAttribute.CommandName, index, commandParameterAttribute.ParameterName);
        }

        /// <summary>
        /// Stores newRange for the parameter and replaces any earlier custom range outright, unlike
        /// UpdateDynamicRange, which intersects.
        /// </summary>
        public void PutDynamicRange<T>(Expression<Func<T>> parameterlamda, GenericRange<T> newRange) where T : IComparable<T>
        {
            RuleKey ruleKey = GetRuleKey(parameterlamda);
            if (CustomRanges.ContainsKey(ruleKey))
            {
                CustomRanges[ruleKey] = newRange;
            }
            else
            {
                CustomRanges.Add(ruleKey, newRange);
            }
        }

        /// <summary>
        /// Narrows an existing custom range to its overlap with newRange, so repeated calls can
        /// only tighten it. Without an existing entry, newRange is stored as given.
        /// </summary>
        public void UpdateDynamicRange<T>(Expression<Func<T>> parameterlamda, GenericRange<T> newRange) where T : IComparable<T>
        {
            RuleKey ruleKey = GetRuleKey(parameterlamda);
            if (CustomRanges.ContainsKey(ruleKey))
            {        
                var existingRange = CustomRanges[ruleKey] as GenericRange<T>;
                // Example: existing [0, 10] and new [2, 20] give min 2 and max 10, so the result
                // is [2, 10]. The range type comes from newRange.
                var min = newRange.Min.IsGreaterThan(existingRange.Min) ? newRange.Min : existingRange.Min;
                var max = newRange.Max.IsLessThan(existingRange.Max) ? newRange.Max : existingRange.Max;

                CustomRanges[ruleKey] = new GenericRange<T>(min, max, newRange.RangeType);
            }
            else
            {
                CustomRanges.Add(ruleKey, newRange);
            }
        }


        /// <summary>
        /// Reads the parameter's limits from the first matching condition. It throws
        /// NotSupportedException when no condition matches or when that condition does not hold
        /// exactly one range.
        /// </summary>
        public GenericRange<T> GetRange<T>(Expression<Func<T>> parameterlamda, bool includeCustomRange = true) where T : IComparable<T>
        {
            RuleKey ruleKey = GetRuleKey(parameterlamda);
            var RangeConditionList = ruleManager.GetConditions(key, ruleKey);

            if (RangeConditionList == null || RangeConditionList.Count == 0)
            {
                throw new NotSupportedException("Range condition not found." +
                           "\r\nRule: " + ruleKey.CommandName + "  " + ruleKey.Index + "  " + ruleKey.ParameterName +
                           "\r\nKey: " + key.Product + "  " + key.HeadFrequency + "  " + key.FWVersion + "  " + key.Frequency +
                           "  " + key.BandWidth + "  " + key.Multiplexor +
                           "\r\n\r\nThe limits file is missing or incomplete.\r\nReinstalling the software may fix this problem."
                           );
            }
            
            // Only the first condition is used, cast to RangeCondition<T>, so T must match the
            // type the rule was loaded with.
            var ranges = ((RangeCondition<T>)RangeConditionList[0]).RangeList;

            if (ranges.Count != 1)
            {
                throw new NotSupportedException("More than 1 range with this parameter." +
                           "\r\nRule: " + ruleKey.CommandName + "  " + ruleKey.Index + "  " + ruleKey.ParameterName +
                           "\r\nKey: " + key.Product + "  " + key.HeadFrequency + "  " + key.FWVersion + "  " + key.Frequency +
                           "  " + key.BandWidth + "  " + key.Multiplexor);
            }
            var range = ranges[0];

            // With a custom range present, the result is the overlap of both ranges, keeping the
            // base range's type: base [1, 100] and custom [5, 200] yield [5, 100]. Passing
            // includeCustomRange false returns the stored range unchanged.
            if (includeCustomRange && CustomRanges.ContainsKey(ruleKey))
            {
                var additionalRange = CustomRanges[ruleKey] as GenericRange<T>;
                var min = range.Min.IsGreaterThan(additionalRange.Min) ? range.Min : additionalRange.Min;
                var max = range.Max.IsLessThan(additionalRange.Max) ? range.Max : additionalRange.Max;
                return new GenericRange<T>(min, max, range.RangeType);

            }
            return range;
        }



        /// <summary>
        /// Returns the first matching condition as a RangeCondition&lt;T&gt;, or null when it is
        /// another kind of condition. No custom range is applied here.
        /// </summary>
        public RangeCondition<T> GetRangeCondition<T>(Expression<Func<T>> parameterlamda) where T : IComparable<T>
        {
            RuleKey ruleKey = GetRuleKey(parameterlamda);

            return ruleManager.GetConditions(key, ruleKey)[0] as RangeCondition<T>;

        }

        /// <summary>
        /// Returns the allowed discrete values from the first matching condition when it is a
        /// ValuesCondition&lt;T&gt;. Otherwise it returns an empty list.
        /// </summary>
        public List<T> GetValues<T>(Expression<Func<T>> parameterlamda) where T : IComparable<T>
        {
            RuleKey ruleKey = GetRuleKey(parameterlamda);
            List<T> values = new List<T>();
            var ValuesConditionList = ruleManager.GetConditions(key, ruleKey);
            if (ValuesConditionList.Count > 0)
            {
                ValuesCondition<T> valuesCondition = ValuesConditionList[0] as ValuesCondition<T>;
                if (valuesCondition != null)
                {
                    values = valuesCondition.ValueList;
                }

                // The custom range filter is inclusive at both ends. Values {1, 2, 4, 8} with
                // custom range [2, 4] give {2, 4}, returned in a new list.
                if (CustomRanges.ContainsKey(ruleKey))
                {
                    List<T> RefinedValues = new List<T>();
                    var Range = CustomRanges[ruleKey] as GenericRange<T>;
                    foreach (T value in values)
                    {
                        if (value.IsGreaterThanOrEqualTo(Range.Min) && value.IsLessThanOrEqualTo(Range.Max))
                        {
                            RefinedValues.Add(value);
                        }
                    }
                    return RefinedValues;
                }
            }
            // Without a custom range, or when no condition matches, the list is returned
            // unfiltered.
            return values;
        }

    }


}
