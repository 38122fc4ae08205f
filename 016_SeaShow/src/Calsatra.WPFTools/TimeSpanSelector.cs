/*
 * Holds the time span the user picked and reports a change to data binding through PropertyChanged
 * and to listeners through SelectionChanged. The static GetPeriod turns a span into a UTC start
 * and end, so views can query data for the chosen window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calsatra.SeaShow.GUI.ViewModels;

namespace Calsatra.WPFTools
{
    /// <summary>
    /// Choice of the time span the views show (today, last day, this week, last week, last 30 days).
    /// </summary>
    public class TimeSpanSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// The selection starts at LastDay, which GetPeriod handles in its default branch.
        /// </summary>
        private TimeSpanType selected = TimeSpanType.LastDay;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the user picks another time span.
        /// </summary>
        public event EventHandler SelectionChanged;

        public IEnumerable<TimeSpanType> Items
        {
            // All enum members are offered in declaration order.
            get { return Enum.GetValues(typeof(TimeSpanType)).Cast<TimeSpanType>(); }
        }

        public TimeSpanType Selected
        {
            get { return selected; }
            set
            {
                // Setting the current value raises no events, so refreshes are not repeated.
                if (selected == value)
                    return;
                selected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Start and end (UTC) of a time span ending now.
        /// </summary>
        public static void GetPeriod(TimeSpanType span, DateTime utcNow, out DateTime from, out DateTime to)
        {
            to = utcNow;
            // ThisDay and ThisWeek start at local midnight, converted back to UTC. An Unspecified
            // utcNow is treated as UTC by ToLocalTime.
            DateTime localToday = utcNow.ToLocalTime().Date;
            switch (span)
            {
                case TimeSpanType.ThisDay:
                    from = localToday.ToUniversalTime();
                    break;
                case TimeSpanType.ThisWeek:
                    // DayOfWeek counts Sunday as 0, so this counts days back to Monday. Example:
                    // Wednesday (3) gives (3 + 6) % 7 = 2, and Sunday (0) gives 6.
                    int sinceMonday = ((int)localToday.DayOfWeek + 6) % 7;
                    from = localToday.AddDays(-sinceMonday).ToUniversalTime();
                    break;
                case TimeSpanType.LastWeek:
                    // LastWeek and Last30Days are rolling windows back from now, not calendar
                    // weeks or months.
                    from = utcNow.AddDays(-7);
                    break;
                case TimeSpanType.Last30Days:
                    from = utcNow.AddDays(-30);
                    break;
                default:
                    // LastDay, and any other value, takes the 24 hours before now.
                    from = utcNow.AddDays(-1);
                    break;
            }
        }
    }
}
