/*
 * Runs a three-stage uninstall wizard over the products the user selected. The start page
 * summarises the automatic and manual removals, the removal stage uninstalls the products one at a
 * time, and the result page reports how many were removed and how much space was freed. Step
 * decides what BuildStep draws, and the single button starts, skips or closes depending on that
 * stage. Each StartUninstall gets StartNextProduct as its completion callback, which queues
 * NextProduct on the dispatcher, so the removals form a chain driven by completions rather than a
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using UninstallWizard.Properties;

namespace UninstallWizard.Controls
{
    public partial class UninstallDlg
    {
        /// <summary>
        /// When true, no product is uninstalled: NextProduct skips the installed-state checks,
        /// waits one second per product on a background task and moves on.
        /// </summary>
        private readonly bool _dryRun = false;
        private List<UninstallProduct> Products;
        private enum eStep
        {
            Start,
            Deinstalling,
            Result
        }
        private eStep Step = eStep.Start;
        private int automaticCount = 0;
        private long oldSize;
        /// <summary>
        /// Keeps only selected products and puts quiet ones in front while keeping their original
        /// relative order. Example: selected A (manual), B (quiet), C (quiet) becomes [A], then [B,
        /// A], then [B, C, A] with automaticCount 2. BuildStart's Take/Skip split depends on this
        /// order.
        /// </summary>
        public UninstallDlg(List<UninstallProduct> products)
        {
            this.Products = new List<UninstallProduct>();
            foreach(var product in products)
            {
                // Prepare the list of selected products for now. Then put the automatic ones first.
                if (!product.IsSelected) continue;
                if (product.IsQuietInstall)
                {
                    Products.Insert(automaticCount, product);
                    ++automaticCount;
                }
                else Products.Add(product);
            }
            InitializeComponent();
            // Free-space baseline taken before any removal; BuildResult compares against it.
            oldSize = GetTotalAvailableSpace();
            Loaded += UninstallDlg_Loaded;
        }

        private void UninstallDlg_Loaded(object sender, RoutedEventArgs e) { BuildStep(); }
        private void BuildStep()
        {
            switch (Step)
            {
                case eStep.Start: BuildStart(); return;
                case eStep.Deinstalling: StartContentPanel.Visibility = Visibility.Collapsed; CurrentStepContent.Visibility = Visibility.Visible; NextProduct(); return;
                case eStep.Result: StartContentPanel.Visibility = Visibility.Collapsed; CurrentStepContent.Visibility = Visibility.Visible; BuildResult(); return;
            }
        }

        /// <summary>
        /// True if the user wants to skip the currently running product removal.
        /// </summary>
        private bool Skipped = false;
        /// <summary>
        /// Passed to StartUninstall as a query, so the running removal can see a skip pressed later
        /// via the button.
        /// </summary>
        private bool IsSkipped() { return Skipped; }
        private void StartNextProduct()
        {
            // BeginInvoke only queues NextProduct on the UI thread, so this callback can be called
            // from a worker thread, as the dry-run task does.
            Dispatcher.BeginInvoke(new UninstallProduct.UninstallDoneDelegate(NextProduct));
        }

        /// <summary>
        /// Index of the next product to start. It is incremented right after starting a product, so
        /// when the completion arrives, currentProduct - 1 is the one that just finished.
        /// </summary>
        private int currentProduct = 0;
        /// <summary>
        /// Sum of Size for products confirmed gone, used as a lower bound for the reported freed
        /// space.
        /// </summary>
        private long minSize = 0;
        /// <summary>
        /// Limits the forced manual retry to one attempt per product.
        /// </summary>
        private bool triedManual = false;
        private void NextProduct()
        {
            // If a quiet removal left the product installed and was not skipped, it is rerun once
            // with ForceManual. currentProduct is not advanced, so the next completion checks the
            // same product again; triedManual is then true and the chain moves on.
            int justUninstalled = currentProduct - 1;
            if (justUninstalled >= 0 && !_dryRun)
            {
                if (!Products[justUninstalled].IsInstalled) minSize += Products[justUninstalled].Size;
                // if quiet installer failed, retry with manual
                else if (!triedManual && !Skipped && Products[justUninstalled].IsQuietInstall)
                {
                    triedManual = true;
                    CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep2ManualForced, Products[justUninstalled].DisplayName);
                    Products[justUninstalled].StartUninstall(StartNextProduct, IsSkipped, ForceManual: true);
                    return;
                }
            }
            // Per-product flags are reset before the next product starts, so a skip press only
            // affects the removal running at that time.
            Skipped = false;
            triedManual = false;
            
            if (currentProduct == Products.Count)
            {
                // There are no products left -> cleanup is done
                Step = eStep.Result;
                BuildStep();
                return;
            }
            // Shown 1-based: with currentProduct 0 and three products, the text gets 1 and 3.
            CurrentStep.Text = string.Format(Properties.Resources.DlgStep2Text, currentProduct + 1, Products.Count);
            BtnNext1.Visibility = Visibility.Visible;
            BtnText.Visibility = Visibility.Visible;
            BtnText.Text = Properties.Resources.DlgBtnSkip;
            if (Products.ElementAt(currentProduct).IsQuietInstall) CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep2Automatic, Products.ElementAt(currentProduct).DisplayName);
            else CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep2Manual, Products.ElementAt(currentProduct).DisplayName);
            if (_dryRun)
            {
                ++currentProduct;
                Task.Factory.StartNew(
                    () =>
                    {
                        Thread.Sleep(1000);
                        StartNextProduct();
                    }
                );
                return;
            }
            // The increment after this call is safe even if the callback fires at once, because
            // NextProduct only runs once the UI thread is free again.
            Products[currentProduct].StartUninstall(StartNextProduct, IsSkipped);
            ++currentProduct;
        }

        private void BuildResult()
        {
            // The header uses the full selection count, taken before RemoveAll shrinks the list.
            CurrentStep.Text = string.Format(Properties.Resources.DlgStep3Text, Products.Count);
            BtnNext1.Visibility = Visibility.Visible;
            BtnText.Visibility = Visibility.Visible;
            BtnText.Text = Properties.Resources.DlgBtnClose;
            int selectedCount = Products.Count;
            // After this, Products holds only what is still installed, so selectedCount -
            // Products.Count is the number removed.
            Products.RemoveAll(m => !m.IsInstalled);
            // Measured free-space growth can be lower than the real amount if other writes happen
            // meanwhile. Example: minSize 500 MB and growth 300 MB gives 500 MB.
            long removedSize = Math.Max(minSize, GetTotalAvailableSpace() - oldSize);
            // Nothing removed gets a plain message, exactly one removed gets the singular text
            // with size, and otherwise the count and size are shown.
            if (selectedCount == Products.Count) CurrentStepContent.Text = Properties.Resources.DlgStep30;
            else if (selectedCount - Products.Count == 1) CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep31, Globals.SizeInBytesToString((ulong)removedSize, true));
            else CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep3, selectedCount - Products.Count, Globals.SizeInBytesToString((ulong)removedSize, true));
        }

        /// <summary>
        /// Sums free space over the drives that pass Globals.IsDriveInfoValid. It is called once at
        /// construction and once at the result to estimate freed space.
        /// </summary>
        private long GetTotalAvailableSpace()
        {
            long totalFreeSpace = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if(!Globals.IsDriveInfoValid(drive)) continue;
                totalFreeSpace += drive.TotalFreeSpace;
            }
            return totalFreeSpace;
        }

        private void BuildStart()
        {
            if (Products.Count == 1) CurrentStep.Text = Properties.Resources.DlgStep1Text1;
            else CurrentStep.Text = string.Format(Properties.Resources.DlgStep1Text, Products.Count);
            BtnNext1.Visibility = Visibility.Visible;
            BtnText.Visibility = Visibility.Visible;
            BtnText.Text = Properties.Resources.DlgBtn;
            StartContentPanel.Children.Clear();
            StartContentPanel.Visibility = Visibility.Visible;
            CurrentStepContent.Visibility = Visibility.Collapsed;

            int manualCount = Products.Count - automaticCount;
            // True only when both kinds exist and at least one has more than one product. With 1
            // automatic and 1 manual it is false, so each gets the icon-style section. With 1
            // automatic and 3 manual it is true, so the lone automatic product is also shown in
            // list style and the sections match.
            bool bothKindPresent = automaticCount > 0 && manualCount > 0 && (automaticCount > 1 || manualCount > 1);

            // Section 1 (optional):
            // Automatic products
            if(automaticCount > 0)
            {
                // Products[0] is the automatic product because the constructor put quiet ones
                // first.
                if (automaticCount == 1 && !bothKindPresent) BuildSingularSection(Products[0], Properties.Resources.DlgStep1Automatic1);
                else
                {
                    List<UninstallProduct> automaticProducts = Products.Take(automaticCount).ToList();
                    BuildPluralSection(automaticProducts, automaticCount == 1 ? Properties.Resources.DlgStep1Automatic1 : string.Format(Properties.Resources.DlgStep1Automatic, automaticCount));
                }
            }

            // visual separator between sections
            if (automaticCount > 0 && manualCount > 0)
                StartContentPanel.Children.Add(new Rectangle() { Height = 20 });

            // Section 2 (optional):
            // Manual products
            if (manualCount > 0)
            {
                // The first manual product sits right after the automatic block.
                if (manualCount == 1 && !bothKindPresent) BuildSingularSection(Products[automaticCount], Properties.Resources.DlgStep1Manual1);
                else
                {
                    List<UninstallProduct> manualProducts = Products.Skip(automaticCount).ToList();
                    BuildPluralSection(manualProducts, manualCount == 1 ? Properties.Resources.DlgStep1Manual1 : string.Format(Properties.Resources.DlgStep1Manual, manualCount));
                }
            }
        }

        /// <summary>
        /// Adds an icon (when there is one) beside the name in large bold type, then the
        /// description centred below.
        /// </summary>
        private void BuildSingularSection(UninstallProduct product, string description)
        {
            StackPanel productPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            
            if (product.Icon != null)
            {
                productPanel.Children.Add(new Image()
                {
                    Source = product.Icon,
                    Width = 64,
                    Height = 64,
                    Margin = new Thickness(0, 0, 12, 0)
                });
            }

            productPanel.Children.Add(new TextBlock()
            {
                Text = product.DisplayName,
                FontSize = 22,
                FontFamily = LorvoTia.Core.Fonts.Bold,
                Foreground = LorvoTia.Core.Brushs.Dark,
                VerticalAlignment = VerticalAlignment.Center
            });
            StartContentPanel.Children.Add(productPanel);

            StartContentPanel.Children.Add(new TextBlock()
            {
                Text = description,
                FontSize = 16,
                FontFamily = LorvoTia.Core.Fonts.Light,
                Foreground = LorvoTia.Core.Brushs.Dark,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0)
            });
        }

        /// <summary>
        /// Adds the description, then all the products' names joined with commas in one wrapping
        /// line.
        /// </summary>
        private void BuildPluralSection(List<UninstallProduct> products, string description)
        {
            StartContentPanel.Children.Add(new TextBlock()
            {
                Text = description,
                FontSize = 16,
                FontFamily = LorvoTia.Core.Fonts.Light,
                Foreground = LorvoTia.Core.Brushs.Dark,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center
            });
            StartContentPanel.Children.Add(new TextBlock()
            {
                Text = string.Join(", ", products.Select(p => p.DisplayName)),
                FontSize = 14,
                FontFamily = LorvoTia.Core.Fonts.Light,
                Foreground = LorvoTia.Core.Brushs.Dark,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0)
            });
        }

        private void BtnNext1_Click(object sender, RoutedEventArgs e)
        {
            if (Step == eStep.Start)
            {
                // Start order: Next -> Start
                Step = eStep.Deinstalling;
                BuildStep();
                return;
            }
            // Only raises the flag. The running removal sees it through IsSkipped, and NextProduct
            // uses it to suppress the manual retry.
            if (Step == eStep.Deinstalling)
            {
                // Skip order: Next -> Skip
                Skipped = true;
                return;
            }
            if (Step == eStep.Result)
            {
                // Finish order: Next -> Finish
                Visibility = Visibility.Collapsed;
                Firework.Fire(true);
            }
        }
    }
}
