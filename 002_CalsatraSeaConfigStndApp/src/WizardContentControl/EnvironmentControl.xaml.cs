using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's environment page (EnvironmentViewModel).
    /// </summary>
    public partial class EnvironmentControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public EnvironmentControl()
        {
            InitializeComponent();
        }
    }
}
