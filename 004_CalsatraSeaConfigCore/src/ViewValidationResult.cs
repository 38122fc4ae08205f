/*
 * A validation result for the view layer. Its constructor sets validity, property name, message
 * and plan index, while Type, Warning, ParameterName and ParameterValue keep their defaults unless
 * assigned.
 */
using Calsatra.Driver.AD2CP.Validator;

namespace Calsatra.SeaConfig.Core
{
    class ViewValidationResult : IValidationResult
    {
        public ResultType Type { get; set; }
        public bool Valid { get; set; }
        public bool Warning { get; set; }
        public string Message { get; set; }
        public string ParameterName { get; set; }
        public string PropertyName { get; set; }
        public object ParameterValue { get; set; }

        public int idx { get; set; }
        public ViewValidationResult(bool valid, string propertyName, string message, int idx)
        {
            Valid = valid;
            PropertyName = propertyName;
            Message = message;
            this.idx = idx;
        }
    }
}
