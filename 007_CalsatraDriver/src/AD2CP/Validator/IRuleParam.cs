/*
 * Declares a named rule parameter whose value is read from a given object and returned untyped.
 */
namespace Calsatra.Driver.AD2CP.Validator
{
    public interface IRuleParam
    {
        string ParamName { get; }
        object GetValue(object obj);
    }
}
