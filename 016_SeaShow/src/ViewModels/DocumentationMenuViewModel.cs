/*
 * Gives menu bindings two commands. Each is created on first read and then reused.
 */
using System;
using System.Windows.Input;
using Calsatra.WPFTools;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;

namespace Calsatra.SeaShow.GUI.ViewModels {
    public class DocumentationMenuViewModel {

        public ICommand OpenAbout {
            get {
                if (openCommand == null) {

                    // Shows the about dialog modally, owned by the main window.
                    openCommand = new RelayCommand(o => {
                        AboutDialog ad = new AboutDialog();
                        ad.Owner = Application.Current.MainWindow;
                        ad.ShowDialog();
                    }
                    );
                }
                return openCommand;
            }            
        }

        public ICommand LinkCommand {
            get {
                if (linkCommand == null) {
                    linkCommand = new RelayCommand(
                        o => {
                            // The parameter must be a Hyperlink; any other type throws on this
                            // cast.
                            Hyperlink link = (Hyperlink)o;
                            String uri = link.NavigateUri.ToString();
                            // Shell execution opens the link's address with the system's default
                            // handler.
                            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                        }
                    );
                }
                return linkCommand;
            }
        }

        private ICommand openCommand;
        private ICommand linkCommand;
    }
}
