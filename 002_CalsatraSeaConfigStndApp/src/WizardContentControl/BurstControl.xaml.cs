using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's burst page (TurbulenceVM).
    /// </summary>
    public partial class BurstControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public BurstControl()
        {
            InitializeComponent();
        }
    }
}
