/*
 * Declares border and range kinds and a condition that checks an object of any type, returning
 * true when it passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.Validator
{
    public enum BorderType
    {
        Lower,
        Upper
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
