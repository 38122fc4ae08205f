/*
 * Processor that accepts other processors through Register and exposes Run.
 */
namespace Calsatra.Processing
{
    public interface IMachine : IProcessor
    {
        void Register(IProcessor proc);
        void Run();
    }
}
