using System.Text.RegularExpressions;

namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Regex Condition validation.
    /// </summary>
    /// <typeparam name="TR">Type of the value to validate</typeparam>
    public class RegexCondition<TR> : ICondition where TR : System.IComparable<TR>
    {
        private readonly string regexPattern = "";

        public RegexCondition(string regexPattern)
        {
            this.regexPattern = regexPattern;
        }

        public bool Validate<T>(T obj)
        {
            // An empty pattern accepts everything.
            if (this.regexPattern.Length == 0)
                return true;

            // Match is unanchored: the value passes if the pattern matches anywhere in
            // obj.ToString(), unless the pattern uses ^ and $.
            return System.Text.RegularExpressions.Regex.Match(obj.ToString(), regexPattern).Success;
        }

        /// <summary>
        /// Return Values Condition as a String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return regexPattern;
        }
    }
}
