namespace Calsatra.Driver.AD2CP.Validator
{
    /// <summary>
    /// Non generic parent of GenericRange, so ranges of different types can be kept together
    /// </summary>
    public interface IGenericRange
    {
    }
}
