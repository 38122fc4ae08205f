// Replacement for Retlang (not served by the registry): Retlang.Fibers, PoolFiber and ThreadFiber.
using System;
using System.Collections.Generic;
using System.Threading;
using Retlang.Core;

namespace Retlang.Fibers
{
    /// <summary>A queue of actions executed in order, one at a time. Actions queued before Start wait for it.</summary>
    public interface IFiber : IExecutionContext, IDisposable
    {
        /// <summary>
        /// Retlang's IFiber also offers scheduling of delayed and repeated actions and a registry
        /// of subscriptions. This one has neither, so disposing a fiber here does not unsubscribe
        /// it from the channels it was given to.
        /// </summary>
        void Start();
    }

    /// <summary>Fiber whose actions run in order on thread-pool threads.</summary>
    public class PoolFiber : IFiber
    {
        private readonly object sync = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool started;
        private bool stopped;
        private bool flushing;

        public void Start()
        {
            lock (sync)
            {
                if (started || stopped)
                    return;
                started = true;
                ScheduleFlush();
            }
        }

        public void Enqueue(Action action)
        {
            lock (sync)
            {
                if (stopped)
                    return;
                queue.Enqueue(action);
                if (started)
                    ScheduleFlush();
            }
        }

        // caller holds sync
        private void ScheduleFlush()
        {
            if (flushing || queue.Count == 0)
                return;
            flushing = true;
            ThreadPool.UnsafeQueueUserWorkItem(_ => Flush(), null);
        }

        private void Flush()
        {
            while (true)
            {
                Action next;
                lock (sync)
                {
                    if (stopped || queue.Count == 0)
                    {
                        flushing = false;
                        return;
                    }
                    next = queue.Dequeue();
                }
                next();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                queue.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>Fiber with its own dedicated thread.</summary>
    public class ThreadFiber : IFiber
    {
        private readonly object sync = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private bool running = true;

        public ThreadFiber()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "ThreadFiber" };
        }

        public void Start()
        {
            if (thread.ThreadState == ThreadState.Unstarted || thread.ThreadState == (ThreadState.Unstarted | ThreadState.Background))
                thread.Start();
        }

        public void Enqueue(Action action)
        {
            lock (sync)
            {
                if (!running)
                    return;
                queue.Enqueue(action);
                Monitor.PulseAll(sync);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action next;
                lock (sync)
                {
                    while (running && queue.Count == 0)
                        Monitor.Wait(sync);
                    if (!running)
                        return;
                    next = queue.Dequeue();
                }
                next();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                running = false;
                queue.Clear();
                Monitor.PulseAll(sync);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
