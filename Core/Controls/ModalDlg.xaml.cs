/*
 * Holds a hosted Control in a borderless dialog window with a close button and a draggable header.
 * The Ctrl property must be set before Init and before the window loads. On Loaded, Ctrl goes into
 * row 1 of MainGrid, and on Unloaded it is removed again. Init sizes the window and subscribes to
 * Ctrl's visibility, so the dialog closes itself when the hosted control hides while the dialog is
 * active. The isClosing flag lets only the first close request call Close.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for ModalDlg.xaml
    /// </summary>
    public partial class ModalDlg : Window
    {
        private bool isClosing = false;
        public ModalDlg()
        {
            InitializeComponent();
            Loaded += ModalDlg_Loaded;
            Unloaded += ModalDlg_Unloaded;
        }

        public bool CloseBtnVisible
        {
            get
            {
                return BtnClose.Visibility == Visibility.Visible;
            }

            set
            {
                if (value)
                {
                    BtnClose.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnClose.Visibility = Visibility.Hidden;
                }
            }
        }

        private void ModalDlg_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing Ctrl frees it from this parent, so the same control can be placed in
            // another panel later.
            MainGrid.Children.Remove(Ctrl);
        }

        private void ModalDlg_Loaded(object sender, RoutedEventArgs e)
        {
            BtnClose.ImgSrc = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "btnCloseApp.png")));
            MainGrid.Children.Add(Ctrl);
            Grid.SetRow(Ctrl, 1);
        }

        /// <summary>
        /// With an owner of 1000×800 and the defaults, the dialog becomes 800×640. Without an owner
        /// the size is left unchanged. The parameter only hides the button and never shows it.
        /// </summary>
        public void Init(double sizeFactorWidth = 0.8, double sizeFactorHeight = 0.8, bool CloseBtnVisible = true)
        {
            if (Owner!=null)
            {
                Width = Owner.ActualWidth * sizeFactorWidth;
                Height = Owner.ActualHeight * sizeFactorHeight;
            }
            if (!CloseBtnVisible)
            {
                BtnClose.Visibility = Visibility.Hidden;
            }
            // Ctrl must already be set here. Calling Init twice subscribes the handler twice.
            Ctrl.IsVisibleChanged += Ctrl_IsVisibleChanged;
        }

        public void Init(int widthPixels, int heightPixels)
        {
            Width = widthPixels; // pixels need no owner to scale with
            Height = heightPixels;
            Ctrl.IsVisibleChanged += Ctrl_IsVisibleChanged;
        }

        private void Ctrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to hidden while this window is active closes it, so a hide that
            // happens during shutdown or in the background is ignored.
            if((bool)e.NewValue==false && IsActive)
            {
                try
                {
                    if (!isClosing)
                    {
                        isClosing = true;
                        Close();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public Control Ctrl { get; set; }

        private void EasyImgButton_Click(object sender, RoutedEventArgs e)
        {
            if (!isClosing)
            {
                isClosing = true;
                Close();
            }
        }

        private void HeadGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
