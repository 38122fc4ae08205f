using System;
using System.Globalization;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Each helper calls CompareTo on the left operand, so a null left value of a reference type
    /// throws NullReferenceException.
    /// </summary>
    public static class ComparableExtensions
    {
        public static bool IsEqualTo<T>(this T leftHand, T value) where T : IComparable<T>
        {
            return leftHand.CompareTo(value) == 0;
        }

        public static bool IsGreaterThan<T>(this T leftHand, T value) where T : IComparable<T>
        {
            return leftHand.CompareTo(value) > 0;
        }

        public static bool IsGreaterThanOrEqualTo<T>(this T leftHand, T value) where T : IComparable<T>
        {
            return leftHand.CompareTo(value) >= 0;
        }

        public static bool IsLessThan<T>(this T leftHand, T value) where T : IComparable<T>
        {
            return leftHand.CompareTo(value) < 0;
        }

        public static bool IsLessThanOrEqualTo<T>(this T leftHand, T value) where T : IComparable<T>
        {
            return leftHand.CompareTo(value) <= 0;
        }
    }

	/// <summary>
	/// Min and Max are stored as given. When Min exceeds Max, Contains is false for every value.
	/// </summary>
	public class GenericRange<T>:IGenericRange where T : IComparable<T>
    {
        public T Min {get;private set;}
        public T Max {get;private set;}
        public GenericRangeType RangeType {get;private set;}

		
        
        /// <summary>
        /// Defaults to Inclusive, the only type ConditionsSerializer creates.
        /// </summary>
        public GenericRange(T min, T max, GenericRangeType rangeType = GenericRangeType.Inclusive)
		{
		    Min = min;
		    Max = max;
            RangeType = rangeType;
		}

		/// <summary>
        /// Determines if the leftHand value is greater than or equal to the lower bound AND
        /// the leftHand value is less than or equal to the upper bound.
		/// </summary>
		private bool IsInclusive(T value)
		{
            return (value.IsGreaterThanOrEqualTo(Min) && value.IsLessThanOrEqualTo(Max));
		}

        /// <summary>
        /// Determines if the leftHand value is greater than or equal to the lower bound AND
        /// the leftHand value is less than the upper bound.
        /// </summary>
        private bool IsInclusiveMin(T value)
		{
            return (value.IsGreaterThanOrEqualTo(Min) && value.IsLessThan(Max));
		}

        /// <summary>
        /// Determines if the leftHand value is greater than the lower bound AND
        /// the leftHand value is less than or equal to the upper bound.
        /// </summary>
        private bool IsInclusiveMax(T value)
		{
            return (value.IsGreaterThan(Min) && value.IsLessThanOrEqualTo(Max));
		}

		/// <summary>
        /// Determines if the leftHand value is greater than the lower bound AND
        /// the leftHand value is less than the upper bound.
		/// </summary>
		private bool IsExclusive(T value)
		{
            return (value.IsGreaterThan(Min) && value.IsLessThan(Max));
		}

        public bool Contains(T value)
        {
            switch (RangeType)
            {
                case GenericRangeType.Inclusive:
                    return IsInclusive(value);
                case GenericRangeType.InclusiveMin:
                    return IsInclusiveMin(value);
                case GenericRangeType.InclusiveMax:
                    return IsInclusiveMax(value);
                case GenericRangeType.Exclusive:
                    return IsExclusive(value);
                // Any value outside the four known range types throws.
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// '[' and ']' mark inclusive ends, '&lt;' and '&gt;' exclusive ends. For example,
        /// Exclusive 1 to 5 writes "&lt;1;5&gt;". Invariant culture keeps the decimal point, so 0.5
        /// writes "0.5".
        /// </summary>
        public override string ToString()
        {
            var result = "[{0};{1}]";
            switch (RangeType)
            {
                case GenericRangeType.Exclusive:
                    result = "<{0};{1}>";
                    break;
                case GenericRangeType.InclusiveMin:
                    result = "[{0};{1}>";
                    break;
                case GenericRangeType.InclusiveMax:
                    result = "<{0};{1}]";
                    break;
            }
            return string.Format(CultureInfo.InvariantCulture, result, Min, Max);
        }
    }
    
    
}
