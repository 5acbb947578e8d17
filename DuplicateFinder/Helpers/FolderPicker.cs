/*
 * Shows a folder selection dialog and records the chosen path in a static field, which
 * GetSelectedFolder reads back. ShowDialog uses the shell CommonOpenFileDialog on versions newer
 * than NT 6.1 and the Windows Forms FolderBrowserDialog otherwise. Both routes pass the selection
 * to CleanKeeper.Helpers.DirectoryChecker.IsDirectoryAllowed and report Ok, NotAllowed or Closed.
 */
using System;
using Microsoft.WindowsAPICodePack.Dialogs;
using DuplicateFinder.Properties;
using DuplicateFinder.FileSystem;
using LorvoTia.Core.Helpers;

namespace DuplicateFinder.Helpers
{
    class FolderPicker
    {
        public enum FolderPickerResult { Ok, Closed, NotAllowed }
        private static string _folderPath;
        static System.Windows.Forms.FolderBrowserDialog legacyFbd;

        /// <summary>
        /// Returns the last path stored by a dialog, including one reported as NotAllowed. After
        /// the newer dialog is closed, this is the initial folder; before any dialog it is null.
        /// </summary>
        public static string GetSelectedFolder()
        {
            return _folderPath;
        }

        private static bool IsWindows7OrBelow()
        {
            // WinVista = NT 6.0, Windows 7 = NT 6.1
            if (System.Environment.OSVersion.Version.Major < 6 ||
                (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor <= 1))
            {
                // We're on 7 or less (XP, 2003, etc)
                return true;
            }
            return false;
        }


        /// <summary>
        /// The dialog is created on the first call and then reused, so InitialFolder only applies
        /// the first time. Later calls open at the previous selection.
        /// </summary>
        private static FolderPickerResult ShowDialogLegacy(string InitialFolder)
        {
            if (legacyFbd == null)
            {
                legacyFbd = new System.Windows.Forms.FolderBrowserDialog()
                {
                    RootFolder = Environment.SpecialFolder.MyComputer,
                    SelectedPath = InitialFolder
                };
            }

            if (legacyFbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(legacyFbd.SelectedPath))
            {
                _folderPath = legacyFbd.SelectedPath;
                if (CleanKeeper.Helpers.DirectoryChecker.IsDirectoryAllowed(_folderPath) == false)
                {
                    return FolderPickerResult.NotAllowed;
                }
                return FolderPickerResult.Ok;
            }
            else return FolderPickerResult.Closed;
        }

        public static FolderPickerResult ShowDialog(string InitialFolder)
        {
            try
            {
                if (!IsWindows7OrBelow())
                {
                    using CommonOpenFileDialog _dialog = new CommonOpenFileDialog();
                    _dialog.IsFolderPicker = true;
                    _dialog.EnsurePathExists = true;
                    _dialog.Multiselect = false;
                    _dialog.InitialDirectory = InitialFolder;
                    // Set before the dialog is shown, so cancelling leaves GetSelectedFolder
                    // returning the initial folder.
                    _folderPath = InitialFolder;
                    if (_dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        _folderPath = _dialog.FileName;
                        if (CleanKeeper.Helpers.DirectoryChecker.IsDirectoryAllowed(_folderPath) == false)
                        {
                            return FolderPickerResult.NotAllowed;
                        }
                        return FolderPickerResult.Ok;
                    }
                    else return FolderPickerResult.Closed;
                }
                else
                    return ShowDialogLegacy(InitialFolder);
            }
            catch(Exception ex)
            {
                // Any failure in either dialog is logged and reported as Closed, and _folderPath
                // keeps whatever it held at that point.
                Logger.Instance.Error("Error Picking Folder");
                Logger.Instance.Exception(ex, "Error Picking Folder");
                return FolderPickerResult.Closed;
            }
        }
    }
}
