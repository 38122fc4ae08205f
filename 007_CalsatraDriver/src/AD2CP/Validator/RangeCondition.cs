using System.Collections.Generic;
using System.Linq;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Range condition allows to validate an object against a range of values.
    /// Examples:
    /// an int between 0 and 16 -> RangeCondition.
    /// an int between 10 and 20 or 30 and 40 -> RangeCondition
    /// </summary>
    /// <typeparam name="TR">Type to be compare, must be a IComparable</typeparam>
    public class RangeCondition<TR> : ICondition where TR : System.IComparable<TR>
    {
        readonly List<GenericRange<TR>> validRanges = new List<GenericRange<TR>>();

        /// <summary>
        /// Keeps the caller's list itself, so later changes to it, or through RangeList, alter what
        /// validates.
        /// </summary>
        public RangeCondition(List<GenericRange<TR>> validRanges)
        {
            this.validRanges = validRanges;
        }

        /// <summary>
        /// Validating Condition
        /// 
        /// Valid value between a set of range.
        /// </summary>
        /// <typeparam name="T">server to validate</typeparam>
        /// <param name="obj">value to validate</param>
        /// <returns>true if necessary</returns>
        public bool Validate<T>(T obj)
        {
            // An empty list places no constraint and accepts any value.
            if (validRanges.Count == 0)
                return true;

            // Enums are checked by name and bools as byte 0 or 1, so TR must be string or byte for
            // those. A null obj throws on GetType.
            object check = obj;
            if (obj.GetType().IsEnum)
            {
                check = obj.ToString();
            }
            else if (obj is bool)
            {
                check = System.Convert.ToByte(obj);
            }
            TR castedobj = (TR)check;

            return validRanges.Any(validRange => validRange.Contains(castedobj));
        }

        public List<GenericRange<TR>> RangeList { get { return validRanges; } }

        /// <summary>
        /// Return Range Condition as a String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Join(";", validRanges);
        }
    }
}
