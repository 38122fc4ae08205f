/*
 * Declares severity levels and a collection that gathers single validation results, one at a time
 * or in batches, and reports overall validity and warnings.
 */
using System.Collections.Generic;
namespace Calsatra.Driver.AD2CP.Validator
{
    public enum ResultType
    {
        /// <summary>
        /// NA is 0, so a result whose Type is never set reports NA.
        /// </summary>
        NA = 0,
        Information = 1,
        Warning = 2,
        Error = 3
    }
    public interface IValidationResults
    {
        List<ValidationResult> Results { get; }

        void Add(ValidationResult result);

        void AddRange(IEnumerable<ValidationResult> result);

        bool IsValid();
        bool IsWarning();
    }

    /// <summary>
    /// Each result carries its severity, flags, message, and the parameter, property and value it
    /// refers to.
    /// </summary>
    public interface IValidationResult
    {
        ResultType Type { get; set; } 
        bool Valid { get; set; }
        bool Warning { get; set; }
        string Message { get; set; }
        string ParameterName { get; set; }
        string PropertyName { get; set; }
        object ParameterValue { get; set; }
    }
}
