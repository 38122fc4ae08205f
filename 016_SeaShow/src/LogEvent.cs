/*
 * LogEvent holds one log entry's time, level, source and message, and LogEventArg passes one such
 * entry to event handlers.
 */
using System;
using log4net.Core;

namespace Calsatra.SeaShow.GUI
{
    public class LogEvent
    {
        public DateTime Timestamp { get; set; }
        public Level LogLevel { get; set; }
        public string LogSource { get; set; }
        public string Message { get; set; }

        public LogEvent(DateTime timestamp, Level logLevel, string logSource, string message)
        {
            Timestamp = timestamp;
            LogLevel = logLevel;
            LogSource = logSource;
            Message = message;
        }
    }

    public class LogEventArg : EventArgs
    {
        public LogEvent LogEvent { get; set; }
        public LogEventArg(LogEvent logEvent)
        {
            LogEvent = logEvent;
        }
    }
}
