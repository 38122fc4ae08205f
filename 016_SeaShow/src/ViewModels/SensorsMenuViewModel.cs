/*
 * Menu view model that only exposes a TimeSpanSelector, created in the constructor and replaceable
 * later.
 */
using Calsatra.Common;
using Calsatra.WPFTools;

namespace Calsatra.SeaShow.GUI.ViewModels {
    public class SensorsMenuViewModel {

        public SensorsMenuViewModel() {
            TimespanSelector = new TimeSpanSelector();
        }

        public TimeSpanSelector TimespanSelector { get; set; }
    }
}
