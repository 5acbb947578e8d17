/*
 * Holds the body of a custom message box: the text plus button, label and result handling. The
 * constructor maps the WPF MessageBoxButton mode onto three buttons. OKCancel and YesNo use Btn1
 * and Btn3 with matching labels, and every other mode shows only Btn2. Each button handler sets
 * Result and then closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for MessageBoxContent.xaml
    /// </summary>
    public partial class MessageBoxContent : UserControl
    {
        /// <summary>
        /// This stays Cancel if the window closes without a button press.
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;

        public MessageBoxContent(MessageBoxButton buttonMode, string text, bool showBackup)
        {
            // ButtonMode is set before InitializeComponent so it is known before the handlers can
            // run.
            ButtonMode = buttonMode;
            InitializeComponent();
            MsgText.Text = text;
            if (ButtonMode == MessageBoxButton.OKCancel || ButtonMode == MessageBoxButton.YesNo)
            {
                if (ButtonMode == MessageBoxButton.YesNo)
                {
                    Lbl1.Visibility = Visibility.Hidden;
                    Lbl3.Visibility = Visibility.Hidden;
                }
                else
                {
                    LblYes.Visibility = Visibility.Hidden;
                    LblNo.Visibility = Visibility.Hidden;
                }
                Btn2.Visibility = Visibility.Hidden;
                if (showBackup)
                {
                    BtnBackItUp.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Btn1.Visibility = Visibility.Hidden;
                Btn3.Visibility = Visibility.Hidden;
            }
        }

        private MessageBoxButton ButtonMode { get; set; }

        void Close()
        {
            Window.GetWindow(this).Close();
        }

        private void ClickBtn1(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            if (ButtonMode == MessageBoxButton.YesNo)
            {
                Result = MessageBoxResult.Yes;
            }
            Close();
        }

        private void ClickBtn2(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        /// <summary>
        /// Does not close the dialog, so the user can still answer afterwards.
        /// </summary>
        private void ClickBtnBackItUp(object sender, RoutedEventArgs e)
        {
            EllemexHelper.OpenProductOrShowUrl(EllemexHelper.EllemexProduct.BackItUp);
        }

        private void ClickBtn3(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            if (ButtonMode == MessageBoxButton.YesNo)
            {
                Result = MessageBoxResult.No;
            }
            Close();
        }
    }
}
