/*
 * Shows content controls inside a ModalDlg owned by the main window and forwards smart-tool
 * requests to a delegate that other code assigns. While a dialog is open, the main window's Tag
 * holds "modal", so other code can tell a dialog is showing.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core
{
    public class Dialogs
    {
        public delegate void DelegateOpenSmartTool(string Id);
        public static DelegateOpenSmartTool OpenSmartTool;

        /// <summary>
        /// The size factors are given for a 1600×900 reference window and are rescaled to the
        /// actual owner, capped at 1. With factor 0.8 and a 1920-wide owner, the width becomes 0.8
        /// × 1600 / 1920 ≈ 0.67; with a 1280-wide owner it reaches 1.0.
        /// </summary>
        public static void ShowModal(Control content, string title, double sizeFactorWidth = 0.8, double sizeFactorHeight = 0.8,bool IsCloseBtnVisible=true)
        {
            ModalDlg dlg = new ModalDlg();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Ctrl = content;
            dlg.Title = title;
            dlg.Icon = Application.Current.MainWindow.Icon;
            sizeFactorHeight = System.Math.Min(1, sizeFactorHeight * 900 / dlg.Owner.Height);
            sizeFactorWidth = System.Math.Min(1,sizeFactorWidth * 1600 / dlg.Owner.Width);
            dlg.Init(sizeFactorWidth, sizeFactorHeight,IsCloseBtnVisible);
            System.Console.WriteLine("Showing modal dialog: " + title);
            System.Console.WriteLine("Owner-Size: " + dlg.Owner.Width + " x " + dlg.Owner.Height);
            Application.Current.MainWindow.Tag = "modal";
            // ShowDialog blocks until the dialog closes, so the Tag reset below runs only after
            // that.
            dlg.ShowDialog();
            Application.Current.MainWindow.Tag = "";
        }
        public static void ShowModal(Control content, string title, int width, int height)
        {
            ModalDlg dlg = new ModalDlg();
            dlg.Owner = Application.Current.MainWindow;
            dlg.Ctrl = content;
            dlg.Title = title;
            dlg.Icon = Application.Current.MainWindow.Icon;
            // This overload skips the reference-size scaling and passes the given width and height
            // straight to Init.
            dlg.Init(width, height);
            Application.Current.MainWindow.Tag = "modal";
            dlg.ShowDialog();
            Application.Current.MainWindow.Tag = "";
        }
        public static void ShowSmartTool(string Id)
        {
            // If no handler is assigned, the request is dropped without any message.
            if (OpenSmartTool != null)
                OpenSmartTool.Invoke(Id);
        }

    }
}
