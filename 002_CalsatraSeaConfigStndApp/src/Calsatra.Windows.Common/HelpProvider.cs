using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Calsatra.Windows.Common
{
    /// <summary>
    /// Opens the program's help: the compiled help file (*.chm) in the Help folder beside the program
    /// (table of contents, or the index at a topic); without one, the Help folder itself.
    /// </summary>
    public static class HelpProvider
    {
        /// <summary>
        /// Resolved next to the program binaries, not from the working directory.
        /// </summary>
        private static string HelpFolder => Path.Combine(AppContext.BaseDirectory, "Help");

        /// <summary>
        /// Only the first .chm found is used. With several files, which one comes first is left to
        /// the file system.
        /// </summary>
        private static string HelpFile => Directory.Exists(HelpFolder) ? Directory.GetFiles(HelpFolder, "*.chm").FirstOrDefault() : null;

        public static void ShowHelpTableOfContents()
        {
            var file = HelpFile;
            if (file != null)
            {
                // The null owner means the help window has no parent window.
                System.Windows.Forms.Help.ShowHelp(null, file, System.Windows.Forms.HelpNavigator.TableOfContents);
            }
            else
            {
                OpenHelpFolder();
            }
        }

        /// <summary>Shows the help at a topic (a window's name, e.g. "Deployment Wizard").</summary>
        public static void ShowHelpTopic(string topic)
        {
            var file = HelpFile;
            if (file != null)
            {
                // KeywordIndex looks the topic up in the help index, so the topic must match an
                // index keyword.
                System.Windows.Forms.Help.ShowHelp(null, file, System.Windows.Forms.HelpNavigator.KeywordIndex, topic);
            }
            else
            {
                OpenHelpFolder();
            }
        }

        private static void OpenHelpFolder()
        {
            if (Directory.Exists(HelpFolder))
            {
                // UseShellExecute is needed to open a folder in the shell. On .NET Core it
                // defaults to false.
                Process.Start(new ProcessStartInfo(HelpFolder) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("No help is installed with this program.", "Help", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
