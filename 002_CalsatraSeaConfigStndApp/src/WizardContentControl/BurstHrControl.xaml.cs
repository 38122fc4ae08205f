using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's high-resolution (HR) page (BurstHrViewModel).
    /// </summary>
    public partial class BurstHrControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public BurstHrControl()
        {
            InitializeComponent();
        }
    }
}
