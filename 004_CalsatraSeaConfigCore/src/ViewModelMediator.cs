/*
 * Keeps a map from message name to registered colleagues, guarded by one lock object. Register and
 * both Unregister overloads edit the lists only while holding the lock. NotifyColleagues takes its
 * snapshot under the lock but calls colleagues after releasing it, so a handler can call back into
 * the mediator without blocking on the lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.SeaConfig.Core
{
    /// <summary>
    /// Hands a message to every colleague registered for it. Colleagues may register, unregister or be disposed while a
    /// message is handed on, so each notification walks a copy of the list. Callers pass (message, args, source), e.g.
    /// ("InstrumentChanged", "InstrumentType", this); colleagues receive (message, source, args).
    /// </summary>
    public class ViewModelMediator
    {
        /// <summary>
        /// This lock guards every read and write of colleagues; no colleague code runs while it is
        /// held.
        /// </summary>
        private readonly object sync = new object();
        private readonly Dictionary<string, List<IViewModelColleague>> colleagues = new Dictionary<string, List<IViewModelColleague>>();

        public void Register(IViewModelColleague colleague, params string[] messages)
        {
            lock (sync)
            {
                foreach (var message in messages)
                {
                    List<IViewModelColleague> list;
                    if (!colleagues.TryGetValue(message, out list))
                    {
                        list = new List<IViewModelColleague>();
                        colleagues.Add(message, list);
                    }

                    // Registering the same colleague twice for one message keeps a single entry,
                    // so it is notified once per message.
                    if (!list.Contains(colleague))
                    {
                        list.Add(colleague);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the colleague from every message's list; the emptied lists stay in the map.
        /// </summary>
        public void Unregister(IViewModelColleague colleague)
        {
            lock (sync)
            {
                foreach (var list in colleagues.Values)
                {
                    list.Remove(colleague);
                }
            }
        }

        public void Unregister(IViewModelColleague colleague, string[] messages)
        {
            lock (sync)
            {
                foreach (var message in messages)
                {
                    List<IViewModelColleague> list;
                    if (colleagues.TryGetValue(message, out list))
                    {
                        list.Remove(colleague);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every registration for all messages; colleagues registered after this start a new
        /// map.
        /// </summary>
        public void ClearColleagues()
        {
            lock (sync)
            {
                colleagues.Clear();
            }
        }

        public void NotifyColleagues(string message, object args = null, object source = null)
        {
            IViewModelColleague[] receivers;
            lock (sync)
            {
                List<IViewModelColleague> list;
                if (!colleagues.TryGetValue(message, out list))
                {
                    // Nobody has registered for this message, so nothing is called.
                    return;
                }

                // A colleague unregistered after this copy is taken is still called once in this
                // pass.
                receivers = list.ToArray();
            }

            foreach (var colleague in receivers)
            {
                colleague.MessageNotification(message, source, args);
            }
        }
    }
}
