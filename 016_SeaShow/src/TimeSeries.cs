/*
 * Holds values keyed by timestamp and keeps the first value given for each time, with a lock
 * object and Start and End fields for callers to use.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.SeaShow.GUI
{

    internal class TimeSeries<T>
    {
        public readonly object AccessLock = new object();
        public Dictionary<DateTime, T> Data = new Dictionary<DateTime, T>();
        public DateTime End;
        public DateTime Start;

        public void Add(DateTime time, T data)
        {
            if (!Data.ContainsKey(time))
                Data.Add(time, data);
        }
    }
}
