/*
 * Abstract base that gives a parameter a fixed name and makes each subclass supply its own
 * ToString.
 */
namespace Calsatra.Driver.AD2CP.Parser.Command
{
    internal abstract class Param
    {
        public string ParamName { get; private set; }

        protected Param(string pName)
        {
            ParamName = pName;
        }

        public abstract override string ToString();
    }
}
