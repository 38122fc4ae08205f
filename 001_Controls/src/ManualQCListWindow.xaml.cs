/*
 * Window listing manual QC records so the user can delete them. The constructor copies the
 * coordinator's records into an observable collection once and binds the window to itself. After
 * that, the list changes only when rows are deleted here.
 */
using Calsatra.SeaReport.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calsatra.SeaReport.Flow.Controls
{
    /// <summary>
    /// Interaction logic for ManualQCListWindow.xaml
    /// </summary>
    public partial class ManualQCListWindow : Window
    {
        ObservableCollection<ManualQC> manualQCList = new ObservableCollection<ManualQC>();
        ManualQCAppCoordinator manualQCAppCoordinator;
        public ManualQCListWindow(ManualQCAppCoordinator manualQCAppCoordinator)
        {
            InitializeComponent();
            this.manualQCAppCoordinator = manualQCAppCoordinator;
            foreach (var item in manualQCAppCoordinator)
            {
                ManualQCList.Add(item);
            }

            this.DataContext = this;
        }

        public ObservableCollection<ManualQC> ManualQCList
        {
            get { return manualQCList; }
        }

        private void deleteOneRow_ButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("Do you really want to delete this entry?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The clicked TextBlock's DataContext is that row's record. The record is removed
                // from the displayed list and from the coordinator, which clears its flags and
                // saves.
                var item = (sender as TextBlock).DataContext as ManualQC;
                ManualQCList.Remove(item);
                manualQCAppCoordinator.Remove(item);
            }
        }
    }
}
