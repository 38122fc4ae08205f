/*
 * Declares a factory that builds a validator for a given key.
 */
namespace Calsatra.Driver.AD2CP.Validator
{
    public interface IValidationFactory
    {
        IValidator CreateValidator(Key key);
    }
}
