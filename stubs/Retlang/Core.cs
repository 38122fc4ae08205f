// Replacement for Retlang (not served by the registry): Retlang.Core, the execution context a fiber offers.
using System;

namespace Retlang.Core
{
    /// <summary>Runs actions queued to it, one after another, in the order they were queued.</summary>
    public interface IExecutionContext
    {
        void Enqueue(Action action);
    }
}
