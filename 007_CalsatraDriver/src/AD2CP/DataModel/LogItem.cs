/*
 * Pairs a DateTime with a message string. Both are fixed at construction, because the setters are
 * private.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class LogItem
    {
        public DateTime Timestamp { get; private set; }
        public string Message { get; private set; }

        public LogItem(DateTime timeStamp, string message)
        {
            Timestamp = timeStamp;
            Message = message;
        }
    }
}
