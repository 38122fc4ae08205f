
/*
 * View model with only an empty constructor and no state.
 */
using Microsoft.Win32;

namespace Calsatra.SeaShow.GUI.ViewModels {
    public class LogMenuViewModel {

        public LogMenuViewModel()
        {

        }
    }

}
