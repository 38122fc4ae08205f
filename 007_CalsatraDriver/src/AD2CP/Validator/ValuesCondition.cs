using System.Collections.Generic;
using System.Linq;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Value condition. Simpliest way of checking if an value is valid.
    /// Example:
    /// instrument accepts either RS232 or RS422  -> ValuesCondition(RS232,RS422)
    /// instrument accepts either 19800 or 115200 -> ValuesCondition(19800,115200)
    /// </summary>
    /// <typeparam name="TR">argument of VoltageValue</typeparam>
    public class ValuesCondition<TR> : ICondition where TR : System.IComparable<TR>
    {
        public System.Collections.Generic.List<TR> ValueList
        {
            get { return validValues; }
        }

        readonly List<TR> validValues = new List<TR>();

        /// <summary>
        /// Holds the caller's list, shared with ValueList rather than copied.
        /// </summary>
        public ValuesCondition(List<TR> validValues)
        {
            this.validValues = validValues;
        }

        public bool Validate<T>(T obj)
        {
            // An empty list accepts any value.
            if (validValues.Count == 0)
                return true;

            // Same conversions as RangeCondition: enums by name for a string TR, bools as byte 0
            // or 1. Any other value must already be exactly TR or the cast throws.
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

            return validValues.Any(validValue => validValue.IsEqualTo(castedobj));
        }

        /// <summary>
        /// Return Values Condition as a String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Join(";", validValues);
        }
    }
}
