/*
 * Loads the uninstallable products once per process on a background task, showing progress on the
 * bar, then hosts a view of them. Static fields share the list and the load task between
 * instances. A control created during loading continues on that task, and one created afterwards
 * shows the list at once. After loading, a long-running task computes each product's size by
 * running its SizeTask synchronously, and it stops early once _kill is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using Window = System.Windows.Window;

namespace UninstallWizard.Controls
{
    public partial class UninstallLoaderCtrl
    {
        private static volatile bool ProductsLoaded;
        private static List<UninstallProduct> Products;

        private static Task loadTask;
        private volatile bool _kill = false;
        private Task sizeTask;

        private delegate void Delegate_OnLoaded();
        private delegate void Update_ProgressChangeDelegate(double Progress);

        public UninstallLoaderCtrl()
        {
            InitializeComponent();
            if (ProductsLoaded) OnLoaded(); // a later control shows the products already loaded
            else if (loadTask != null) loadTask.ContinueWith(t => Dispatcher.BeginInvoke(new Delegate_OnLoaded(OnLoaded))); // or those the first one loads
            // Only the first instance starts loading; later ones wait on or reuse its result.
            if (ProductsLoaded || loadTask != null) return;
            loadTask = Task.Factory.StartNew(() => LoadProducts(this));
        }

        /// <summary>
        /// Sets _kill so the size loop stops at the next product, then blocks until it ends.
        /// </summary>
        ~UninstallLoaderCtrl()
        {
            _kill = true;
            if (sizeTask != null && !sizeTask.IsCompleted) sizeTask.Wait();
        }

        private static void LoadProducts(UninstallLoaderCtrl self)
        {
            if (ProductsLoaded) return;

            // Progress callbacks go to the instance that started the load.
            Products = UninstallProduct.AllProducts(self.LoadProducts_ProgressChange).ToList();
            // Now try to load Store Apps as well, which might fail in certain conditions.
            // Just continue in that case (but log it). Store applications just won't show up then.
            try
            {
                Products.AddRange(UninstallProduct.AllStoreProducts());
            }
            catch(Exception e)
            {
                Logger.Instance.Exception(e, "Failed to load Store products");
            }

            // Set before OnLoaded is queued, so controls constructed from now on take the direct
            // path in the constructor.
            ProductsLoaded = true;
            self.Dispatcher.BeginInvoke(new Delegate_OnLoaded(self.OnLoaded));
            // start the file size checking task
            self.sizeTask = Task.Factory.StartNew(() => { foreach (UninstallProduct product in Products) { if (self._kill) break; if (product.SizeTask != null) product.SizeTask.RunSynchronously(); } }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Progress arrives as a fraction and is shown as a percentage: 0.25 becomes 25.
        /// </summary>
        private void Update_ProgressChange(double Progress) { PbProgress.SetProgressDispatched(Progress * 100.0, Properties.Resources.Progress); }
        private void LoadProducts_ProgressChange(double Progress) { Dispatcher.BeginInvoke(new Update_ProgressChangeDelegate(Update_ProgressChange), Progress); }
        private void OnLoaded()
        {
            ContentHost.Content = new BasicOuterView(new UninstallView(Products), Products);
            PbProgress.Visibility = Visibility.Collapsed;
            ContentHost.Visibility = Visibility.Visible;
        }
    }
}
