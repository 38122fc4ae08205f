/*
 * Declares a validator that checks objects, exposes the collected results, gives default values
 * and conditions per command, index and parameter, and fills defaults into an object.
 */
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.Validator
{
    public interface IValidator
    {
        bool Validate<T>(T obj);
        ValidationResults GetResults();
        object GetDefaultValue(Key key, string commandName, int index, string parameterName);
        /// <summary>
        /// The object is passed by ref so an implementation can assign it a new value, including a
        /// new struct.
        /// </summary>
        void SetDefaults<T>(ref T obj);
        List<ICondition> GetConditions(string commandName, int index, string parameterName);
    }
}
