using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's consequence panel (IConsequenceVM).
    /// </summary>
    public partial class ConsequenceControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no logic.
        /// </summary>
        public ConsequenceControl()
        {
            InitializeComponent();
        }
    }
}
