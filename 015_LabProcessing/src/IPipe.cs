using System.Linq;

namespace Calsatra.Processing
{
    public interface IInput<T> 
    {
        /// <summary>
        /// Method used to retrieve the current data from a connected
        /// IO Node. Underlying input node is transparently advanced
        /// when Next returns true
        /// </summary>
        DataValue<T> Get();
        /// <summary>
        /// Method used to advance the underlying input node.
        /// Returns false then there is no more data available
        /// it ia a bad idea to execute it in a if() expression
        /// and expect Get() tp retrieve data in the ifblock...
        /// Get() must be the used to retrieve the result of Next,
        /// and it must be used before the next invokation of Next.
        /// </summary>
        bool Next();
        /// <summary>
        /// Axes for this node
        /// </summary>
        Axes Axes { get;  }
    }

    public interface IOutput <T>
    {
        void Put(DataValue<T> value);
        Axes Axes { get;  }
    }

    /// <summary>
    /// Combines both ends, so one object serves as output of one node and input of another.
    /// </summary>
    public interface IPipe <T> : IOutput<T>, IInput <T>
    {
        /// <summary>
        /// Redeclared so Axes on an IPipe reference is not ambiguous between IOutput and IInput.
        /// </summary>
        Axes Axes { get; }
    }
}
