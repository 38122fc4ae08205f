using System;
namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Non generics parent of BoundingCondition.
    /// Maintain the child BoundingCondition as an ICondition.
    /// but allow us to get the specific BorderType to choose the correct helper function
    /// </summary>
    public abstract class BorderCondition : ICondition
    {
        /// <summary>
        /// Get the Border Type
        /// </summary>
        public abstract BorderType BorderType { get; }

        /// <summary>
        /// Get value inside condition
        /// </summary>
        public abstract object Value { get; }

        /// <summary>
        /// Get inclusive flag
        /// </summary>
        public abstract bool Inclusive { get; }

        /// <summary>
        /// Implementation of Icondition.Validate 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public abstract bool Validate<T>(T obj);
    }

    /// <summary>
    /// Check if a value is bound inside a range.
    /// For instance a temperature sensor returns values above 100 or below 0
    /// </summary>
    /// <typeparam name="TR">Comparable Type of the border condition</typeparam>
    public class BorderCondition<TR> : BorderCondition
        where TR : System.IComparable<TR>
    {
        BorderType borderType;
        TR value;
        bool inclusive;
        
        public override BorderType BorderType
        {
            get { return borderType; }
        }

        /// <summary>
        /// Returns the bound as object; value-type bounds are boxed.
        /// </summary>
        public override object Value
        {
            get { return value; }
        }

        public override bool Inclusive
        {
            get { return inclusive; }
        }

        /// <summary>
        /// Construct the Border Condition
        /// </summary>
        /// <param name="borderType">Border to validate against (Lower / Upper)</param>
        /// <param name="value">value to validate against</param>
        /// <param name="inclusive">include the bound inside the allowed value</param>
        public BorderCondition(BorderType borderType, TR value, bool inclusive = true)
        {
            this.borderType = borderType;
            this.value = value;
            this.inclusive = inclusive;
        }

        /// <summary>
        /// Validating Condition:
        /// 
        /// Find out if a value is inside of a boundary
        /// </summary>
        /// <typeparam name="T">Type of the value to validate</typeparam>
        /// <param name="obj">value to validate</param>
        /// <returns></returns>
        public override bool Validate<T>(T obj)
        {
            // Going through object is what allows a T to be cast to TR. Unboxing needs the exact
            // type, so an int checked against a BorderCondition<long> throws InvalidCastException.
            object check = obj;
            switch (borderType)
            {
                // The stored bound is the receiver of each helper, so the bound is compared with
                // the checked value and not the reverse.
                case BorderType.Lower:
                    if (inclusive)
                        return value.IsLessThanOrEqualTo((TR)check);
                    else
                        return value.IsLessThan((TR)check);
                case BorderType.Upper:
                    if (inclusive)
                        return value.IsGreaterThanOrEqualTo((TR)check);
                    else
                        return value.IsGreaterThan((TR)check);
            }
            // Reached only for a BorderType other than Lower or Upper, which always fails.
            return false;
        }

        /// <summary>
        /// return border condition as string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Interval notation for the bound, e.g. Lower with 0 inclusive gives "Lower_[0]" and
            // Upper with 100 exclusive gives "Upper_(100)".
            string first = inclusive ? "[" : "(";
            string second = inclusive ? "]" : ")";
            return borderType.ToString() + "_" + first + value.ToString() + second;
        }
    }
}
