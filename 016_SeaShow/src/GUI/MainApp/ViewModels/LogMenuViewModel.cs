using Calsatra.WPFTools.Commands.Parameterless;

using Microsoft.Win32;

namespace Calsatra.SeaShow.GUI.ViewModels {
    public class LogMenuViewModel {

        public LogMenuViewModel()
        {

        }
    }

}
