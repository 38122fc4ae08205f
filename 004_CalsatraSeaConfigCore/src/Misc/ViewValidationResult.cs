/*
 * Carries the result of one view-level validation check. The constructor sets only the validity,
 * property name and message, so Type, Warning, ParameterName and ParameterValue keep their
 * defaults until assigned.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    using System;
    using Calsatra.Driver.AD2CP.Validator;

    public class ViewValidationResult : IValidationResult
    {
        public ViewValidationResult(bool valid, string propertyName, string message)
        {
            Valid = valid;
            PropertyName = propertyName;
            Message = message;
        }

        public ResultType Type { get; set; }

        public bool Valid { get; set; }

        public bool Warning { get; set; }

        public string Message { get; set; }

        public string ParameterName { get; set; }

        public string PropertyName { get; set; }

        public object ParameterValue { get; set; }
    }
}
