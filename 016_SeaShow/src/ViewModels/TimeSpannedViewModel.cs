using System.Linq;
using Calsatra.WPFTools;
using Calsatra.WPFTools.Converters;
using System.Windows;
using Calsatra.SeaShow.GUI.ViewModels;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// Time spann type
    /// </summary>
    public enum TimeSpanType
    {
        /// <summary>
        /// Data from today
        /// </summary>
        [DisplayString("Today")]
        ThisDay,
        
        /// <summary>
        /// Data from last day
        /// </summary>
        [DisplayString("Last day")]
        LastDay,

        /// <summary>
        /// Data from this week
        /// </summary>
        [DisplayString("This week")]
        ThisWeek,

        /// <summary>
        /// Data from last week
        /// </summary>
        [DisplayString("Last week")]
        LastWeek,

        /// <summary>
        /// Data from last 30 days
        /// </summary>
        [DisplayString("Last 30 days")]
        Last30Days
    }
}

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Interface used to notify view about time span changes.
    /// </summary>
    public interface ITimeSpanned
    {
        /// <summary>
        /// Time span attached tio viewmodel
        /// </summary>
        TimeSpanType TimeSpann { get; set; }
    }

    
}
