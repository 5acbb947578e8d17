// Replacement for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog of the Windows API Code Pack
// (not served): the folder picker LorvoTia uses, shown with WPF's OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            // Always picks a folder, unlike the library, which honours IsFolderPicker.
            OpenFolderDialog dialog = new OpenFolderDialog() { InitialDirectory = InitialDirectory, Multiselect = Multiselect };
            if (dialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }

        // the library's dialog holds a native one; OpenFolderDialog holds nothing to release
        public void Dispose()
        {
        }
    }
}
