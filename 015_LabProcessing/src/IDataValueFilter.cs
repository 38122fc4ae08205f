/*
 * Contract for a step that acts on one current typed value.
 */
namespace Calsatra.Processing
{
    public interface IDataValueFilter<T>
    {
        void Execute(DataValue<T> currentValue);
    }
}
