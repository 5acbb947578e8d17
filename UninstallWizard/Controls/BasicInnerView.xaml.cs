/*
 * Shows a child uninstall list and an uninstall button whose enabled state and caption follow how
 * many products are selected. SetProducts subscribes to every product's SelectChanged and checks a
 * queued registry key; if one matches, only that product is selected and the uninstall flow starts
 * at once. Both the button and a double-click check the protector state, offer an unlock, and stop
 * unless it is Unlocked. They then open a modal dialog over the whole list, drop products no
 * longer installed, and refresh the tool's state text and the child view. SetProducts must run
 * before AddControl, because the recount reads Products.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using UninstallWizard.Properties;

namespace UninstallWizard.Controls
{
    public partial class BasicInnerView : UserControl
    {
        #region Attributes

        /// <summary>
        /// Set by SetProducts and kept as the caller's list, so the RemoveAll after each dialog
        /// shrinks the list that every holder sees.
        /// </summary>
        List<UninstallProduct> Products = null;
        /// <summary>
        /// Set by AddControl; it is refreshed after every dialog so it shows the pruned list.
        /// </summary>
        UninstallView child = null;

        #endregion

        #region Lifecycle

        public BasicInnerView()
        {
            InitializeComponent();

            // Starts in the same state that BasicInnerView_OnChanged gives for zero selected
            // products.
            BtnBack.IsEnabled = false;
            BtnBack.Opacity = 0.5;
            BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline0;
            BtnSubline.Opacity = 0.5;

            this.Loaded += BasicInnerView_Loaded;
        }

        /// <summary>
        /// SetProducts also calls this with null arguments, so the queued-product check runs when
        /// products arrive as well as on Loaded.
        /// </summary>
        private void BasicInnerView_Loaded(object sender, RoutedEventArgs e)
        {
            bool found = false;
            string queued = LorvoTia.Core.Helpers.InstalledProducts.GetQueuedProduct();

            // A null or empty queue leaves the current selection untouched.
            if(!string.IsNullOrEmpty(queued))
            {
                // All selections are cleared first so that at most the queued product ends up
                // selected; if no key matches, everything stays cleared and no dialog opens.
                foreach(var p in Products)
                {
                    p.IsSelected = false;
                }

                foreach(var p in Products)
                {
                    // Keys are compared ignoring case, and the first match wins.
                    if (queued.Equals(p.RegKey, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        p.IsSelected = true;
                        found = true;
                        break;
                    }
                }
            }

            if(found)
            {
                // Btn_Click ignores its arguments, so nulls are enough here.
                Btn_Click(null, null);
            }
        }

        public void SetProducts(List<UninstallProduct> products)
        {
            this.Products = products;

            foreach(var p in Products)
            {
                p.SelectChanged += this.BasicInnerView_OnChanged;
            }

            BasicInnerView_Loaded(null, null);
        }

        public void AddControl(Control control)
        {
            MainGrid.Children.Add(control);
            // This is a hard cast, so any control that is not an UninstallView throws here before
            // the event is hooked.
            this.child = (UninstallView)control;
            this.child.DoubleClickUninstall += this.OnDoubleClickUninstall;
            Grid.SetRow(control, 0);
            // Brings the button in line with the selection set by SetProducts.
            this.BasicInnerView_OnChanged();
        }

        /// <summary>
        /// Recounts selected products on every call. For example, 0 gives a disabled, faded button,
        /// 1 gives the singular caption, and 3 gives the formatted caption with 3.
        /// </summary>
        private void BasicInnerView_OnChanged()
        {
            int c = 0;

            foreach(var p in Products)
            {
                if(p.IsSelected)
                {
                    c++;
                }
            }

            if(c == 0)
            {
                BtnBack.IsEnabled = false;
                BtnBack.Opacity = 0.5;
                BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline0;
                BtnSubline.Opacity = 0.5;
                BtnBackText.Opacity = 0.5;
                this.ImgLock.Visibility = Visibility.Hidden;
            }
            else
            {
                BtnSubline.Visibility = Visibility.Visible;
                if (c == 1)
                {
                    BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline1;
                }
                else
                {
                    BtnSubline.Text = string.Format(Properties.Resources.UIBtnCaptionSubline, c);
                }
                BtnBack.IsEnabled = true;
                BtnBack.Opacity = 1;
                BtnSubline.Opacity = 1;
                BtnBackText.Opacity = 1;

                // The lock icon only appears while something is selected and the protector is not
                // Unlocked; the zero case always hides it.
                if(SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                {
                    this.ImgLock.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        #region Events

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
            {
                LorvoTia.Core.UnlockableWindow.ClickUnlock();

                // State is read again after ClickUnlock; if it is still not Unlocked, the click
                // ends here and nothing is uninstalled.
                if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                {
                    return;
                }

                this.ImgLock.Visibility = Visibility.Hidden;
            }

            // The dialog receives the whole list and works from each product's IsSelected flag.
            Dialogs.ShowModal(new UninstallDlg(this.Products), Properties.Resources.DisplayName, 0.5, 0.6, true);

            // oh well, clear this mess :(
            Products.RemoveAll(m => !m.IsInstalled);

            // Recounts after the removal, since removed products may have been the selected ones.
            BasicInnerView_OnChanged();

            // refresh if possible
            if(UninstallWizardBase.Instance != null)
            {
                // Recomputes the tool's StateText from the product count.
                UninstallWizardBase.Instance.Refresh();
            }

            if(child != null)
            {
                child.Refresh();
            }
        }

        private void OnDoubleClickUninstall(UninstallProduct product)
        {
            if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
            {
                LorvoTia.Core.UnlockableWindow.ClickUnlock();

                if (SmartProtect.Protector.Instance.State != SmartProtect.Protector.eProtectState.Unlocked)
                {
                    return;
                }

                this.ImgLock.Visibility = Visibility.Hidden;
            }

            // Saves the selection flags by index. They are restored before RemoveAll so that the
            // indices still match the same products.
            var selected = Products.Select(p => p.IsSelected).ToList();

            foreach(var p in Products)
            {
                p.IsSelected = false;
            }

            // During the dialog, only the double-clicked product is selected.
            product.IsSelected = true;

            Dialogs.ShowModal(new UninstallDlg(this.Products), Properties.Resources.DisplayName, 0.5, 0.6, true);

            for(int i = 0; i < Products.Count; i++)
            {
                Products[i].IsSelected = selected[i];
            }

            // oh well, clear this mess :(
            Products.RemoveAll(m => !m.IsInstalled);
            BasicInnerView_OnChanged();

            // refresh if possible
            if (UninstallWizardBase.Instance != null)
            {
                UninstallWizardBase.Instance.Refresh();
            }

            if (child != null)
            {
                child.Refresh();
            }
        }

        #endregion
    }
}
