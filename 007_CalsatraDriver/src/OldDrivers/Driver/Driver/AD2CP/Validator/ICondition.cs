namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Essential interface for validation Instrument Message settings
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// Overriden implementation of ToString()
        /// </summary>
        /// <returns>string containing all valid value</returns>
        string ToString();

        /// <summary>
        /// Implementation of Validate
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool Validate<T>(T obj);
    }
}
