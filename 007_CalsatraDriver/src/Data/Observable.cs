/*
 * Base for push sources that run a producer loop on their own thread and fan each item, raw chunk,
 * completion or error out to a list of observers. Subscribing adds an observer and starts the
 * thread when it is the first one, and disposing the returned object removes it. Every
 * notification walks a copy of the list taken under its lock, so a callback can subscribe or
 * unsubscribe without breaking the loop that called it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Calsatra.Driver.Data
{
    public abstract class Observable<T>
    {
        protected List<IDataObserver<T>> observers;
        protected bool disposed;
        private Thread thread;

        protected abstract void ThreadRun();

        public Observable()
        {
            observers = new List<IDataObserver<T>>();
            // Placeholder thread; Subscribe replaces it with a new one each time it starts the
            // loop, because a Thread cannot be started twice.
            thread = new Thread(ThreadRun);
        }

        protected void Notify(T obj)
        {
            foreach (var observer in SnapshotObservers())
            {
                observer.OnNext(obj);
            }
        }

        protected void NotifyRaw(byte[] data)
        {
            foreach (var observer in SnapshotObservers())
            {
                observer.OnRaw(data);
            }
        }

        protected void NotifyCompleted()
        {
            foreach (var observer in SnapshotObservers())
            {
                observer.OnCompleted();
            }
        }

        protected void NotifyError(Exception exception)
        {
            foreach (var observer in SnapshotObservers())
            {
                observer.OnError(exception);
            }
        }

        private List<IDataObserver<T>> SnapshotObservers()
        {
            lock (observers)
            {
                return new List<IDataObserver<T>>(observers);
            }
        }

        public IDisposable Subscribe(IDataObserver<T> observer)
        {
            lock (observers)
            {
                if (!observers.Contains(observer))
                    observers.Add(observer);

                // The loop starts only when this call left exactly one observer and the previous
                // run has ended; subscribing an observer that is already in the list adds nothing.
                if(observers.Count == 1 && !thread.IsAlive)
                {
                    thread = new Thread(ThreadRun);
                    thread.Start();
                }
            }

            // The Unsubscriber holds the same list instance, so its removal is seen by the running
            // loop's observer-count check.
            return new Unsubscriber(observers, observer);
        }

        private class Unsubscriber : IDisposable
        {
            private List<IDataObserver<T>> observers;
            private IDataObserver<T> observer;

            public Unsubscriber(List<IDataObserver<T>> observers, IDataObserver<T> observer)
            {
                this.observers = observers;
                this.observer = observer;
            }

            public void Dispose()
            {
                lock (observers)
                {
                    if (observer != null && observers.Contains(observer))
                        observers.Remove(observer);
                }
            }
        }
    }
}
