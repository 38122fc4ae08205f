/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout; it holds no
 * state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for InstrumentInfoUserControl.xaml
    /// </summary>
    public partial class InstrumentInfoUserControl : UserControl
    {
        public InstrumentInfoUserControl()
        {
            InitializeComponent();
        }
     }

}
