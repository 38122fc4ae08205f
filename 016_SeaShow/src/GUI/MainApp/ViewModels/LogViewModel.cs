using System;
using System.Collections.ObjectModel;
using log4net.Appender;
using log4net.Core;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// log4net appender that hands each logged event to the program (the Log page).
    /// </summary>
    public class LogEventAppender : AppenderSkeleton
    {
        public event EventHandler<LogEventArg> NewLogEvent;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (NewLogEvent != null)
                NewLogEvent(this, new LogEventArg(new LogEvent(loggingEvent.TimeStamp, loggingEvent.Level,
                                                               loggingEvent.LoggerName, loggingEvent.RenderedMessage)));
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
            appender.NewLogEvent += (s, e) => SensorsViewModel.Dispatch(() =>
            {
                Events.Insert(0, e.LogEvent);
                if (Events.Count > MaxEvents)
                    Events.RemoveAt(Events.Count - 1);
            });
        }

        public ObservableCollection<LogEvent> Events { get; private set; }
    }
}
