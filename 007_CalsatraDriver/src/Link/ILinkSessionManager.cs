/*
 * Defines a queued task record pairing a target object and an argument with an event that lets a
 * caller wait for it.
 */
using Retlang.Core;
using Retlang.Fibers;
using System;
using System.Threading;
namespace Calsatra.Driver.Link
{
    public class WaitedTask
    {
        public WaitedTask(Object obj, Object arg)
        {
            Target = obj;
            Argument = arg;
            // The event starts unsignaled, so a waiter blocks until Set is called on it.
            FileFlushedEvent = new ManualResetEventSlim(false);
        }
        internal Object Target
        {
            get;
            set;
        }
        internal Object Argument
        {
            get;
            set;
        }

        internal ManualResetEventSlim FileFlushedEvent
        {
            get;
            set;
        }
    }
}
