/*
 * Carries the outcome of checking one parameter value against its conditions, and gathers such
 * outcomes for a whole validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// used to manage the conformance of a value to rules
    /// </summary>
	public class ValidationResult:IValidationResult
	{
        /// <summary>
        /// Shared instances with no parameter details. Their properties are settable, so a change
        /// to one is seen by every holder.
        /// </summary>
        public static readonly ValidationResult ValidResult = new ValidationResult(true, ResultType.NA, null, null, null, 0, null, null);
        public static readonly ValidationResult InvalidResult = new ValidationResult(false, ResultType.NA, null, null, null, 0, null, null);

        public ResultType Type { get; set; }
        public bool Valid { get; set; }
        /// <summary>
        /// Warning and ClassName are not set by the constructor, so they stay false and null unless
        /// assigned.
        /// </summary>
        public bool Warning { get; set; }
        public string Message { get; set; }
        public string ClassName { get; set; }
        public string ParameterName { get; set; }
        public string PropertyName { get; set; }
        public int Idx { get; set; }
        public object ParameterValue { get; set; }
        public List<ICondition> Conditions { get; set; }

        public ValidationResult(bool valid, ResultType type, string message, string parameterName, string propertyName, int idx, object parameterValue, List<ICondition> conditions)
		{
            Valid = valid;
            Type = type;
            Message = message;
            ParameterName = parameterName;
            PropertyName = propertyName;
            Idx = idx;
            ParameterValue = parameterValue;
            Conditions = conditions;
		}

    }

    public class ValidationResults:IValidationResults
    {
        public List<ValidationResult> Results { get { return results; } }
        private readonly List<ValidationResult> results = new List<ValidationResult>();

        public List<ValidationResult> InvalidResults()
        {
            // Selects by Type being Error, not by the Valid flag, so a result marked invalid with
            // another type is left out.
            return results.Where(result => result.Type == ResultType.Error).ToList();
        }
        public void Add(ValidationResult result)
        {
            results.Add(result);
        }
        public void AddRange(IEnumerable<ValidationResult> result)
        {
            results.AddRange(result);
        }
        public bool IsValid()
        {
            // An empty list is valid, since All holds on no elements; IsWarning is false on an
            // empty list.
            return results.All(result => result.Valid);
        }
        public bool IsWarning()
        {
            return results.Any(result => result.Warning);
        }

        public override string ToString()
        {
            // Messages are joined with no separator; a null message adds nothing.
            return results.Aggregate("", (current, result) => current + result.Message);
        }

    }
}
