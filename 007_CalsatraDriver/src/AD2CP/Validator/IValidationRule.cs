/*
 * Declares rule severity and a rule that names its command, parameter and property and turns one
 * object into one result.
 */
namespace Calsatra.Driver.AD2CP.Validator
{
    public enum ValidationLevel
    {
        /// <summary>
        /// Error is 0, so a rule whose Level is never set counts as Error.
        /// </summary>
        Error = 0,
        Warning = 1
    }

    public interface IValidationRule
    {
        string RuleName { get; set; }
        string CommandName { get; set; }
        string ParameterName { get; set; }

        string PropertyName { get; set; }

        ValidationLevel Level { get; set; }
        string Caption { get; set; }

        ValidationResult Validate<T>(T obj, int idx = 0);
    }
}
