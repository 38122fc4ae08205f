using System;
namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// defines a rule parameter
    /// </summary>
    public class RuleParam<T, TR> : IRuleParam
    {
        /// <summary>
        /// gets the name of the parameter
        /// </summary>
        /// <value>The name of the parameter</value>
        public string ParamName { get; private set; }

        /// <summary>
        /// gets the function to access the parameter
        /// </summary>
        /// <value>The parameter func</value>
        public Func<T, TR> ParamFunc { get; private set; }

        public RuleParam(string pName, Func<T, TR> pAction)
        {
            ParamName = pName;
            ParamFunc = pAction;
        }

        /// <summary>
        /// returns the value of the parameter
        /// </summary>
        /// <returns>The value</returns>
        /// <param name="obj">Object.</param>
        public object GetValue(object obj)
        {
            // Throws InvalidCastException when obj is not a T. Null passes the cast only when T is
            // a reference type.
            return ParamFunc((T)obj);
        }
    }
}
