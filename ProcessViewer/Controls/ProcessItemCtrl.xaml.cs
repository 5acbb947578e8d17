/*
 * Shows a detail panel for one ProcessItem and fills it in on Loaded: name and path, process
 * count, icon, the installed product that owns the executable's folder, a bar chart of the last
 * minute's usage, and text ratings for activity, load and community reports. Each image load and
 * the product lookup sit in their own try block, so a missing resource or failed lookup only
 * leaves the affected part empty or hidden. The buttons act on the same item: a web search on the
 * file name, queuing an uninstall of the owning product, reporting the process, and terminating it
 * after confirmation, which also closes the hosting window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using MessageBox = LorvoTia.Core.MessageBox;
using Path = System.IO.Path;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for ProcessItemCtrl.xaml
    /// </summary>
    public partial class ProcessItemCtrl : UserControl
    {
        /// <summary>
        /// Set on Loaded from the executable's own icon and stays null when none is found; in that
        /// case only the image falls back to a default picture.
        /// </summary>
        public ImageSource Icon { get; private set; }

        private ProcessItem ProcessItem;

        public ProcessItemCtrl(ProcessItem processItem)
        {
            // Stored before InitializeComponent but read only once Loaded fires, when the named
            // XAML elements exist.
            this.ProcessItem = processItem;

            this.InitializeComponent();

            Loaded += ProcessItemCtrl_Loaded;
        }

        private void ProcessItemCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            LblName.Text = ProcessItem.DisplayName;
            // Without a path, both the label and the value are collapsed so no empty path row
            // remains.
            if (!string.IsNullOrEmpty(ProcessItem.Path))
            {
                LblPath.Text = ProcessItem.DisplayPath;
                LblPath.ToolTip = ProcessItem.Path;
            }
            else
            {
                LblPathLabel.Visibility = Visibility.Collapsed;
                LblPath.Visibility = Visibility.Collapsed;
            }

            // A count of 1 or less leaves the count row in whatever state the markup gives it.
            if (ProcessItem.ProcessCount > 1)
            {
                LblProcessCountLabel.Visibility = Visibility.Visible;
                LblProcessCount.Visibility = Visibility.Visible;

                LblProcessCount.Text = ProcessItem.ProcessCount.ToString();
            }

            // Falls back to defaultIcon.png from the resources directory; if that load also fails,
            // the image stays empty.
            Icon = Images.IcoFromFile(ProcessItem.Path);
            if (Icon != null)
            {
                ImgIcon.Source = Icon;
            }
            else
            {
                try
                {
                    string path = Path.Combine(Globals.AbsoluteResourcesDirectory, "defaultIcon.png");
                    var bmp = new BitmapImage(new Uri(path));
                    bmp.Freeze();

                    ImgIcon.Source = bmp;
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                string path = Path.Combine(Globals.AbsoluteResourcesDirectory, "search.png");
                var bmp = new BitmapImage(new Uri(path));
                bmp.Freeze();
                ImgSearch.Source = bmp;
                BtnSearch.ToolTip = ProcessViewer.Properties.Resources.BtnWeb;
            }
            catch (Exception ex)
            {

            }

            bool productFound = false;
            if (!string.IsNullOrEmpty(ProcessItem.Path))
            {
                try
                {
                    // The product is looked up by the folder containing the executable, not the
                    // file itself; a found product fills the product row and shows the small
                    // uninstall button.
                    string product = InstalledProducts.GetProductForPath(System.IO.Path.GetDirectoryName(ProcessItem.Path));
                    if (!string.IsNullOrEmpty(product))
                    {
                        productFound = true;
                        LblProduct.Text = product;

                        try
                        {
                            string path = Path.Combine(Globals.AbsoluteResourcesDirectory, "uninstall.png");
                            var bmp = new BitmapImage(new Uri(path));
                            bmp.Freeze();
                            ImgUninstall.Source = bmp;
                            BtnUninstallSmall.ToolTip = ProcessViewer.Properties.Resources.BtnUninstall;
                            BtnUninstallSmall.Visibility = Visibility.Visible;
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            // Covers no path, no product and a failed lookup alike, hiding both the label and the
            // value panel.
            if (!productFound)
            {
                LblProductLabel.Visibility = Visibility.Collapsed;
                ProductValuePanel.Visibility = Visibility.Collapsed;
            }

            try
            {
                string path = Path.Combine(Globals.AbsoluteResourcesDirectory, "thumbsdown.png");
                var bmp = new BitmapImage(new Uri(path));
                bmp.Freeze();
                ImgThumbsDown.Source = bmp;
                BtnThumbsDown.ToolTip = ProcessViewer.Properties.Resources.TooltipReportProcess;

                // An already reported item hides the button, so it cannot be reported again from
                // this panel.
                if (ProcessItem.IsReported)
                {
                    BtnThumbsDown.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                BtnThumbsDown.Visibility = Visibility.Collapsed;
            }

            double percentageMax = ProcessItem.GetLastMinuteMaxUsage();
            // The chart scale is floored at 1% so a zero maximum cannot divide by zero; for
            // example, a maximum of 0.004 becomes 0.01, and the labels read 1.0% and 0.5%.
            if (percentageMax < 0.01)
                percentageMax = 0.01;

            // Usage values are fractions, so the top label is the maximum times 100 and the middle
            // label half of that: a maximum of 0.25 gives 25.0% and 12.5%.
            string percentageMaxString = (percentageMax * 100.0).ToString("F1") + "%";
            string percentageMidString = (percentageMax * 50.0).ToString("F1") + "%";

            LblYMax.Content = percentageMaxString;
            LblYMid.Content = percentageMidString;
            LblYMaxR.Content = percentageMaxString;
            LblYMidR.Content = percentageMidString;

            // One star-width column per sample, so all bars share the width equally and appear in
            // the order GetChronologicalUsage returns them.
            for (int i = 0; i < ProcessItem.SampleCount; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                GridLMA.ColumnDefinitions.Add(columnDefinition);

                double usage = ProcessItem.GetChronologicalUsage(i);
                // Bar height scales usage against the floored maximum: with a maximum of 0.25, a
                // usage of 0.1 gives a factor of 0.4, that is 40% of the grid height.
                double usageFactor = percentageMax > 0 ? (usage / percentageMax) : 0;

                Rectangle rect = new Rectangle();
                rect.VerticalAlignment = VerticalAlignment.Bottom;
                rect.HorizontalAlignment = HorizontalAlignment.Stretch;
                // ActualHeight is read once during Loaded, so the bars keep these heights if the
                // grid is later resized.
                rect.Height = GridLMA.ActualHeight * usageFactor;
                // Color follows absolute usage, not the scaled factor: 0.5 and above is red, 0.1
                // up to 0.5 is yellow, and below 0.1 is green, so the 0.1 above is yellow.
                if (usage >= 0.5)
                    rect.Fill = ProcessItem.BrushRed;
                else if (usage >= 0.1)
                    rect.Fill = ProcessItem.BrushYellow;
                else
                    rect.Fill = ProcessItem.BrushGreen;

                GridLMA.Children.Add(rect);
                Grid.SetColumn(rect, GridLMA.ColumnDefinitions.Count - 1);
            }

            float activity = ProcessItem.LastMinutePercentActivity;
            // Activity of 0.5 and above reads high, 0.2 up to 0.5 reads medium, and anything lower
            // reads low.
            if (activity >= 0.5f)
            {
                LblInfoActivity.Text = ProcessViewer.Properties.Resources.ValueHigh;
            }
            else if (activity >= 0.2f)
            {
                LblInfoActivity.Text = ProcessViewer.Properties.Resources.ValueMedium;
            }
            else
            {
                LblInfoActivity.Text = ProcessViewer.Properties.Resources.ValueLow;
            }

            double percentage = ProcessItem.GetLastMinuteAverageUsage();
            // Load uses much lower thresholds than activity: an average of 0.1 already counts as
            // high and 0.02 as medium, so 0.05 reads medium.
            if (percentage >= 0.1)
            {
                LblInfoLoad.Text = ProcessViewer.Properties.Resources.ValueHigh;
            }
            else if (percentage >= 0.02)
            {
                LblInfoLoad.Text = ProcessViewer.Properties.Resources.ValueMedium;
            }
            else
            {
                LblInfoLoad.Text = ProcessViewer.Properties.Resources.ValueLow;
            }

            int reportCount = ProcessItem.CommunityReportCount;
            // More than 100 reports rates the process disruptive; more than 10, or IsReported set,
            // rates it partly disruptive; for example, 5 reports with IsReported gives partly
            // disruptive.
            if (reportCount > 100)
            {
                LblInfoRating.Text = ProcessViewer.Properties.Resources.RatingDisruptive;
            }
            else if (reportCount > 10 || ProcessItem.IsReported)
            {
                LblInfoRating.Text = ProcessViewer.Properties.Resources.RatingPartlyDisruptive;
            }
            else
            {
                LblInfoRating.Text = ProcessViewer.Properties.Resources.RatingUnknown;
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Searches the web for only the executable's file name, escaped for use as a query
            // value.
            Globals.OpenUrl("http://www.google.com/search?q=" + Uri.EscapeDataString(Path.GetFileName(ProcessItem.Path)));
        }

        private void BtnUninstallSmall_Click(object sender, RoutedEventArgs e)
        {
            // The panel collapses itself, queues an uninstall for the product owning the
            // executable's folder, and opens the window registered under that name.
            Visibility = Visibility.Collapsed;

            InstalledProducts.QueueUninstall(System.IO.Path.GetDirectoryName(ProcessItem.Path));
            WindowManager.ShowWindow("UninstallWizardBase");
        }

        private async void BtnThumbsDown_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the button before the await stops a second report while the first is still
            // pending.
            BtnThumbsDown.Visibility = Visibility.Collapsed;

            await ProcessReporter.ReportProcessAsync(ProcessItem.FileName);
            // After a report, the rating is at least partly disruptive and becomes disruptive once
            // the count exceeds 100.
            if (ProcessItem.CommunityReportCount > 100)
            {
                LblInfoRating.Text = ProcessViewer.Properties.Resources.RatingDisruptive;
            }
            else
            {
                LblInfoRating.Text = ProcessViewer.Properties.Resources.RatingPartlyDisruptive;
            }
        }

        private void BtnTerminateDetail_Click(object sender, RoutedEventArgs e)
        {
            var headline = string.Format(ProcessViewer.Properties.Resources.TerminateConfirmationHeadline, ProcessItem.DisplayName);
            var result = MessageBox.WorkingThreadShowConfirmation(ProcessViewer.Properties.Resources.TerminatenConfirmation, headline, false);
            if (result == MessageBoxResult.OK)
            {
                // After OK, the process is terminated and the hosting window, if there is one, is
                // closed; any other result does nothing.
                var parentWindow = Window.GetWindow(this);
                ProcessItem.Terminate();
                if (parentWindow != null)
                {
                    parentWindow.Close();
                }
            }
        }
    }
}
