/*
 * Contract for a named processing unit with Init and Tick steps.
 */
namespace Calsatra.Processing
{
    public interface IProcessor
    {
        void Init();
    
        string Name  { get; }
        bool Tick();
    }
}
