using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using log4net.Appender;
using log4net.Core;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// log4net appender that hands each logged event to the program (the Log page). The events logged while nothing
    /// listened (the start, before the Log page subscribes) are kept until taken.
    /// </summary>
    public class LogEventAppender : AppenderSkeleton
    {
        private readonly List<LogEvent> unheard = new List<LogEvent>();

        public event EventHandler<LogEventArg> NewLogEvent;

        /// <summary>
        /// The events logged while nothing listened, oldest first; later calls return only those logged since.
        /// </summary>
        public IList<LogEvent> TakeUnheard()
        {
            // Append may run on any logging thread, so the list is locked.
            lock (unheard)
            {
                var taken = new List<LogEvent>(unheard);
                unheard.Clear();
                return taken;
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var logEvent = new LogEvent(loggingEvent.TimeStamp, loggingEvent.Level, loggingEvent.LoggerName, loggingEvent.RenderedMessage);
            // The event is raised on the logging thread. Events with no subscriber are kept for
            // TakeUnheard.
            if (NewLogEvent != null)
                NewLogEvent(this, new LogEventArg(logEvent));
            else
                lock (unheard)
                    unheard.Add(logEvent);
        }
    }

    /// <summary>
    /// Log page: the events logged since the start, newest first.
    /// </summary>
    public class LogViewModel
    {
        private const int MaxEvents = 1000;

        public LogViewModel(LogEventAppender appender)
        {
            Events = new ObservableCollection<LogEvent>();
            // Subscribing comes before TakeUnheard, so an event logged in between is heard rather
            // than lost. Live events are queued to the UI thread, newest first, and the oldest is
            // dropped past 1000.
            appender.NewLogEvent += (s, e) => SensorsViewModel.Dispatch(() =>
            {
                Events.Insert(0, e.LogEvent);
                if (Events.Count > MaxEvents)
                    Events.RemoveAt(Events.Count - 1);
            });
            // what was logged before the page listened, as the log file holds it from the start
            foreach (var logEvent in appender.TakeUnheard())
                Events.Insert(0, logEvent);
        }

        public ObservableCollection<LogEvent> Events { get; private set; }
    }
}
