using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.Validator
{
    public enum BorderType
    {
        Low,
        Up
    }

    public enum GenericRangeType
    {
        Inclusive,
        Exclusive,
        InclusiveMin,
        InclusiveMax
    }

    public interface ICondition
    {
        bool Validate<T>(T obj);
    }
}
