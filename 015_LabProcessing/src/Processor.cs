namespace Calsatra.Processing
{
    /// <summary>Base of the processors a machine runs: registers itself with the machine.</summary>
    public abstract class Processor : IProcessor
    {
        protected Processor(IMachine machine)
        {
            Machine = machine;
            // The machine receives this object before any derived constructor body runs, so fields
            // set in those bodies are still unassigned during Register.
            machine.Register(this);
        }

        protected IMachine Machine { get; private set; }

        public virtual void Init()
        {
        }

        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public virtual bool Tick()
        {
            return false;
        }
    }

    /// <summary>Input of a processor, reading from the node connected as its <see cref="Source"/>.</summary>
    public class InNode<T> : IInput<T>
    {
        public IInput<T> Source { get; set; }

        public DataValue<T> Get()
        {
            // Source must be connected first, because every call forwards to it.
            return Source.Get();
        }

        public bool Next()
        {
            return Source.Next();
        }

        public Axes Axes
        {
            get { return Source.Axes; }
        }
    }
}
