using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's echo-sounder page (EchoSounderViewModel).
    /// </summary>
    public partial class EchoSounderControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public EchoSounderControl()
        {
            InitializeComponent();
        }
    }
}
