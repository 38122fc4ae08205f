// Replacement for WindowsAPICodePack's CommonOpenFileDialog (package not served): the members SeaConfig calls, shown with WPF's OpenFolderDialog / OpenFileDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Picks a folder (<see cref="IsFolderPicker"/>) or a file; <see cref="FileName"/> holds the choice.
    /// </summary>
    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// Null here until a choice is made; the library's getter throws instead.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            CommonDialog dialog;
            if (IsFolderPicker)
            {
                dialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
            }
            else
            {
                dialog = new OpenFileDialog { InitialDirectory = InitialDirectory };
            }

            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = dialog is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
