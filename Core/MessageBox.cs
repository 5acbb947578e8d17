/*
 * Shows message boxes in two ways: through a delegate that other code assigns, for callers on
 * worker threads, or directly as a modal dialog built from MessageBoxContent.
 */
using System.Windows;
using LorvoTia.Core.Controls;

namespace LorvoTia.Core
{
    public class MessageBox
    {
        /// <summary>
        /// The signature matches ShowDispatched, so that method can be assigned to this delegate.
        /// </summary>
        public delegate MessageBoxResult Delegate_Show(string text, string title, MessageBoxButton buttons, bool ShowBackup);

        public static Delegate_Show ShowMessageBox;

        public static MessageBoxResult WorkingThreadShowInformation(string Content, string title)
        {
            // If no delegate is assigned, both helpers return Cancel without showing anything.
            if (ShowMessageBox != null)
                return ShowMessageBox(Content, title, MessageBoxButton.OK, false);
            else
                return MessageBoxResult.Cancel;
        }

        public static MessageBoxResult WorkingThreadShowConfirmation(string Content, string title,bool ShowBackup=false)
        {
            if (ShowMessageBox != null)
                return ShowMessageBox(Content, title, MessageBoxButton.OKCancel, ShowBackup);
            else
                return MessageBoxResult.Cancel;
        }



        public static MessageBoxResult ShowDispatched(string text, string title, MessageBoxButton buttons, bool showBackup=false)
        {
            MessageBoxContent msg = new MessageBoxContent(buttons, text, showBackup);
            // A null or empty title falls back to the main window's title.
            if (string.IsNullOrEmpty(title))
                title = Application.Current.MainWindow.Title;
            // The dialog is wider when the backup option is shown. Result is read only after the
            // modal dialog has closed.
            Dialogs.ShowModal(msg, title, showBackup?0.8:0.5, 0.3);
            return msg.Result;
        }
    }
}
