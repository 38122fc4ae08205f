/*
 * Declares Open, which takes string arguments and an interactive flag and returns a bool, and
 * Close.
 */
namespace Calsatra.Common
{
    public interface IConsole
    {
        bool Open(string[] args, bool isInteractive);
        void Close();
    }
}
