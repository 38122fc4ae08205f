// Replacement for Retlang (not served by the registry): Retlang.Channels, publish/subscribe onto fibers.
using System;
using System.Collections.Generic;
using Retlang.Fibers;

namespace Retlang.Channels
{
    public interface IChannel<T>
    {
        /// <summary>Hands the message to every subscriber's fiber; false when nobody subscribes.</summary>
        bool Publish(T msg);

        /// <summary>Delivers each later message on the fiber, in publishing order. Dispose the result to unsubscribe.</summary>
        IDisposable Subscribe(IFiber fiber, Action<T> receive);
    }

    public class Channel<T> : IChannel<T>
    {
        private readonly object sync = new object();
        private List<Subscription> subscribers = new List<Subscription>();

        public bool Publish(T msg)
        {
            List<Subscription> current = subscribers;
            foreach (Subscription s in current)
            {
                Subscription target = s;
                target.Fiber.Enqueue(() =>
                {
                    if (target.Active)
                        target.Receive(msg);
                });
            }
            return current.Count > 0;
        }

        public IDisposable Subscribe(IFiber fiber, Action<T> receive)
        {
            if (fiber == null) throw new ArgumentNullException("fiber");
            if (receive == null) throw new ArgumentNullException("receive");
            var subscription = new Subscription(this, fiber, receive);
            lock (sync)
            {
                var copy = new List<Subscription>(subscribers);
                copy.Add(subscription);
                subscribers = copy;
            }
            return subscription;
        }

        private void Remove(Subscription subscription)
        {
            lock (sync)
            {
                var copy = new List<Subscription>(subscribers);
                copy.Remove(subscription);
                subscribers = copy;
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Channel<T> owner;
            public readonly IFiber Fiber;
            public readonly Action<T> Receive;
            public volatile bool Active = true;

            public Subscription(Channel<T> owner, IFiber fiber, Action<T> receive)
            {
                this.owner = owner;
                Fiber = fiber;
                Receive = receive;
            }

            public void Dispose()
            {
                Active = false;
                owner.Remove(this);
            }
        }
    }
}
