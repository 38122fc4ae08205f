using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's deployment page (DeploymentViewModel).
    /// </summary>
    public partial class DeploymentControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public DeploymentControl()
        {
            InitializeComponent();
        }
    }
}
