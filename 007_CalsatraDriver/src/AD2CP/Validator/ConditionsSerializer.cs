/*
 * Converts between condition text and ICondition objects for rule files. Deserialize picks a value
 * type from the parameter's Type and hands the text to ParseConditions. ParseConditions splits the
 * parenthesised body into segments and sorts each one into a numeric range, literal values or a
 * character-class regular expression. Each kind yields at most one condition, so a result holds up
 * to three entries: RangeCondition, then ValuesCondition, then RegexCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// serializes and deserializes rules
    /// </summary>
	public static class ConditionsSerializer
    {
        /// <summary>
        /// Serializes the specified conditions.
        /// </summary>
        /// <returns>The serialize.</returns>
        /// <param name="conditions">Conditions.</param>
		public static string Serialize(List<ICondition> conditions)
		{
            // Conditions are joined by their ToString text with no separator, so an empty list
            // gives an empty string.
            return conditions.Aggregate("", (current, condition) => current + condition.ToString());
		}

        /// <summary>
        /// Deserialize the specified type and cond.
        /// </summary>
        /// <returns>The deserialize.</returns>
        /// <param name="type">Type.</param>
        /// <param name="cond">Cond.</param>
		public static List<ICondition> Deserialize(Type type, string cond)
		{
            // Stays null when the type matches none of the checks below, and that null is returned
            // to the caller.
            List<ICondition> conditions = null;

            if (type == typeof(float))
            {
                conditions = ParseConditions<float>(cond);
            }

            if (type == typeof(double))
            {
                conditions = ParseConditions<double>(cond);
            }

            if (type == typeof(byte))
            {
                conditions = ParseConditions<byte>(cond);
            }

            if (type == typeof(UInt16))
            {
                conditions = ParseConditions<UInt16>(cond);
            }

            if (type == typeof(UInt32))
            {
                conditions = ParseConditions<UInt32>(cond);
            }

            if (type == typeof(Int16))
            {
                conditions = ParseConditions<Int16>(cond);
            }

            if (type == typeof(Int32))
            {
                conditions = ParseConditions<Int32>(cond);
            }

            if (type == typeof(string))
            {
                conditions = ParseConditions<string>(cond);
            }

            // Boolean conditions are parsed as byte values, so they are written as numbers.
            if (type == typeof(Boolean))
            {
                conditions = ParseConditions<byte>(cond);
            }

            // Enum conditions are parsed as strings; an enum type matches none of the fixed types
            // above.
            if (type.IsEnum)
            {
                conditions = ParseConditions<string>(cond);
            }
            return conditions;
		}

        /// <summary>
        /// Example: "([0;10];5;7)" gives the segments "[0;10]" and "5;7", so one RangeCondition
        /// from 0 to 10 and one ValuesCondition holding 5 and 7. Text that Convert.ChangeType
        /// cannot turn into T throws out of this method.
        /// </summary>
        private static List<ICondition> ParseConditions<T>(string conditions) where T : IComparable<T>
        {
            var result = new List<ICondition>();
            var ranges = new List<GenericRange<T>>();
            var literals = new List<T>();
            var regex = "";

            // Only the text between the first "(" and the next ")" is kept; without parentheses
            // the group is empty, the split yields one empty segment and the result is an empty
            // list.
            var cond = Regex.Match(conditions, @"\(([^)]*)\)").Groups[1].Value;            
            // Splits on ";" only where it sits next to a bracket, so the ";" inside "[0;10]" and
            // between plain literals stays for the branches below.
            var conds = Regex.Replace(Regex.Replace(cond, "];", "]__SPLIT__"), ";\\[", "__SPLIT__[").Split(new string[] { "__SPLIT__" }, StringSplitOptions.None);

    		foreach (var cod in conds)
            {
                if (cod.Contains("'"))
                {
                    // A quoted bracket pair such as "['a';'z']" becomes the class range "a-z" once
                    // ";" turns into "-" and quotes and brackets are removed.
                    if (cod.Contains(";") && cod.Contains("[") && cod.Contains("]"))
                    {
                        regex += Regex.Replace(cod.Replace(";", "-"), "['\\[\\]]", "");
                    } else {
                        // Quoted single values such as "'a';'b'" add "ab"; a bare "." is escaped
                        // to "\." so it matches only a dot inside the class.
                        foreach(var val in cod.Split(';'))
                        {
                            if (val == ".")
                            {
                                regex += "\\" + val.Replace("'", "");
                            } else {
                                regex += val.Replace("'", "");
                            }
                        }
                    }
                }
                else if (cod.Contains("^") )
                {
                   // A segment with "^" is taken as a whole pattern and replaces anything gathered
                   // so far, rather than being appended.
                   regex = cod;
                }
                //Range value []
                else if (cod.StartsWith("[") && cod.EndsWith("]"))
                {
                    // Brackets and double quotes are trimmed, then the first two values become the
                    // minimum and maximum of an inclusive range, parsed with invariant culture so
                    // "1.5" reads the same in every locale.
                    var vals = cod.Trim('[', ']').Split(';');
                    for (var i = 0; i < vals.Length; i++) {
                        vals[i] = vals[i].Trim('\"');
                    }
                    var min = (T)Convert.ChangeType(vals[0], typeof(T), CultureInfo.InvariantCulture);
                    var max = (T)Convert.ChangeType(vals[1], typeof(T), CultureInfo.InvariantCulture);
                    ranges.Add(new GenericRange<T>(min, max));
                }
                else if (cod.Length > 0)
                {                    
                    foreach (var values in cod.Split(';'))
                    {
                        T conv;
                        // When the segment holds any double quote, each value has its double
                        // quotes removed before conversion, e.g. "A";"B" yields A and B.
                        if (cod.Contains('"'))
                        {
                            conv = (T)Convert.ChangeType(values.Replace("\"", ""), typeof(T), CultureInfo.InvariantCulture);
                        } else {
                            conv = (T)Convert.ChangeType(values, typeof(T), CultureInfo.InvariantCulture);
                        }
                        literals.Add(conv);
                    }
                }
            }

            if (ranges.Count > 0)
            {
                result.Add(new RangeCondition<T>(ranges));
            }

            if (literals.Count > 0)
            {
                result.Add(new ValuesCondition<T>(literals));
            }

            if (regex.Length > 0)
            {
                // Gathered characters are wrapped as "^[...]+$", so "a-z" matches one or more
                // lowercase letters. A pattern that already contains "]+$" is kept as is, while a
                // caret segment without it is wrapped too, so "^0" becomes the negated class
                // "^[^0]+$".
                if (!regex.Contains("]+$"))
                {
                    regex = "^[" + regex + "]+$";
                }
                result.Add(new RegexCondition<string>(regex));
            }
            return result;
        }
	}
}
