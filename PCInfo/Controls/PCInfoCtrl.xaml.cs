/*
 * A WPF panel that shows the information held by a PCInfoBase object, which it keeps both as a
 * field and as the DataContext for bindings. On load it splits the tool name into two parts, adds
 * the machine name to the headline, and styles the link buttons. The open and copy handlers both
 * use the base's readable text, and size changes resize the headline row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LorvoTia.Core.Helpers;

namespace PCInfo.Controls
{
    /// <summary>
    /// Interaction logic for PCInfoCtrl.xaml
    /// </summary>
    public partial class PCInfoCtrl : UserControl
    {
        PCInfoBase Base;

        public PCInfoCtrl(PCInfoBase InfoBase)
        {
            Base = InfoBase;
            // Assigned before InitializeComponent, so bindings in the markup already see this
            // object when they are created.
            DataContext = InfoBase;

            InitializeComponent();
            IconScore.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "IconScore.png")));

            Loaded += PCInfoCtrl_Loaded;
        }

        private void PCInfoCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // split up in multiple lines
            string Line1 = Properties.Resources.SmartToolName;
            string Line2 = "";
            int SplitPos = 0;
            bool Uppercase = false;

            // Starts at index 1 and looks for two uppercase letters in a row, splitting before the
            // first of them; for "PCInfo", i=2 finds 'I' after 'C', giving "P" and "CInfo".
            // SplitPos keeps the last uppercase index seen.
            for (int i = 1; i < Properties.Resources.SmartToolName.Length; i++)
            {
                if (Char.IsUpper(Properties.Resources.SmartToolName[i]))
                {
                    SplitPos = i;

                    if (Uppercase)
                    {
                        Line1 = Properties.Resources.SmartToolName.Substring(0, (i - 1));
                        Line2 = Properties.Resources.SmartToolName.Substring((i - 1));
                        break;
                    }
                    else
                    {
                        Uppercase = true;
                    }
                }
                else
                {
                    Uppercase = false;
                }
            }

            // Used when no pair was found: "SmartTool" splits at its last capital, index 5, into
            // "Smart" and "Tool". A name with no capital after index 0 stays whole.
            if (String.IsNullOrEmpty(Line2) && SplitPos > 0)
            {
                Line1 = Properties.Resources.SmartToolName.Substring(0, SplitPos);
                Line2 = Properties.Resources.SmartToolName.Substring(SplitPos);
            }

            ComputerName.Text = Line1 + " " + Line2 + " (" + Environment.MachineName + ")";

            // init buttons
            EasyBtnOpen.SetAsOldSchoolLinkBtn();
            EasyBtnCopy.SetAsOldSchoolLinkBtn();
            EasyBtnScore.SetAsOldSchoolLinkBtn();
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            string DestFileName = System.IO.Path.GetTempFileName();
            // Only the path changes; the file that GetTempFileName created keeps its old name.
            DestFileName = System.IO.Path.ChangeExtension(DestFileName, ".txt");
            try
            {
                System.IO.File.WriteAllText(DestFileName, Base.GetReadableComputerInfo());
                // UseShellExecute opens the .txt file in the program the system links to that
                // extension.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DestFileName) { UseShellExecute = true });
            }

            catch (Exception ex)
            {
                Logger.Instance.Exception(ex, "PCInfo BtnOpen");
            }
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Base.GetReadableComputerInfo());
        }

        private void BtnScore_Click(object sender, RoutedEventArgs e)
        {
            EllemexHelper.OpenProductOrShowUrl(EllemexHelper.EllemexProduct.SmartTool);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height below 600 gives a 60 row, below 650 gives 90, and otherwise 120; the score
            // icon shows only in that last case.
            if (e.NewSize.Height < 600)
            {
                HeadlineRow.Height = new GridLength(60);
                IconScore.Visibility = Visibility.Collapsed;
            }
            else if (e.NewSize.Height < 650)
            {
                HeadlineRow.Height = new GridLength(90);
                IconScore.Visibility = Visibility.Collapsed;
            }
            else
            {
                HeadlineRow.Height = new GridLength(120);
                IconScore.Visibility = Visibility.Visible;
            }
        }
    }
}
