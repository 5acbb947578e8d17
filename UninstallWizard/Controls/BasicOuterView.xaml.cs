/*
 * Wraps the inner view: it hands the inner view the product list and child control, and once
 * loaded moves itself down by 10 when the protector reports IsOnSale.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace UninstallWizard.Controls
{
    public partial class BasicOuterView : UserControl
    {

        private List<UninstallProduct> Products = null;
        /// <summary>
        /// Keeps the top margin from being increased again if Loaded fires more than once.
        /// </summary>
        private bool marginChanged = false;
        #region Lifecycle

        public BasicOuterView(Control control, List<UninstallProduct> products)
        {
            this.Products = products;
            InitializeComponent();
            // Must come before AddControl, which recounts the selection over these products.
            this.InnerView.SetProducts(Products);
            this.InnerView.AddControl(control);
            this.Loaded += BasicOuterView_Loaded;
        }

        private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.marginChanged == false && SmartProtect.Protector.Instance.IsOnSale)
            {
                Thickness t = this.Margin;
                t.Top += 10;
                this.Margin = t;

                marginChanged = true;
            }
        }

        #endregion
    }
}
