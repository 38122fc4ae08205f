namespace Calsatra.SeaConfig.StndApp
{
  using System.Windows;

  /// <summary>
  /// Interaction logic for DvlWindow.xaml
  /// </summary>
  public partial class DvlWindow : Window
  {
    public DvlWindow()
    {
      // Loads the XAML layout; named controls stay null until this runs.
      this.InitializeComponent();
    }
  }
}
