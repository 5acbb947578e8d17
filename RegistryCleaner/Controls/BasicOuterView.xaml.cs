/*
 * Hosts a supplied control in an inner view and offers a button that opens the last report, shown
 * only when that report exists. The report object is created once, with the view.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;

namespace RegistryCleaner.Controls
{
    /// <summary>
    /// Interaction logic for BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : UserControl
    {
        Report Report =LorvoTia.Core.Helpers.Report.GetReport(Properties.Resources.SmartCheckName,"");
        public BasicOuterView(Control control)
        {
            InitializeComponent();
            InnerView.AddControl(control);
            Loaded += BasicOuterView_Loaded;
        }

        private void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
        {
            // This check runs on Loaded, not in the constructor. Hidden, unlike Collapsed, keeps
            // the button's layout space.
            if (Report.Exists)
            {
                OpenReportBtn.Text = LorvoTia.Core.Helpers.Report.LastReportCaption;
            }
            else OpenReportBtn.Visibility = Visibility.Hidden;
        }

        private void OpenReportBtn_Click(object sender, RoutedEventArgs e)
        {
            Report.OpenLast();
        }
    }
}
