/*
 * Once loaded, the control moves down by 10 units of top margin, but only when
 * Protector.Instance.IsOnSale is true.
 */
using System.Windows;
using System.Windows.Controls;
using SmartProtect;

namespace SmartDiskView.Controls
  {
    /// <summary>
    /// Interaktionslogik für SmartToolBasicOuterView.xaml
    /// </summary>
    public partial class SmartToolBasicOuterView : UserControl
      {
        public SmartToolBasicOuterView()
          {
            InitializeComponent();

            this.Loaded += BasicOuterView_Loaded;

          }

        /// <summary>
        /// The flag stops later Loaded events from shifting the margin again.
        /// </summary>
        private bool marginChanged = false;
        void BasicOuterView_Loaded(object sender, RoutedEventArgs e)
          {
            if (!marginChanged && Protector.Instance.IsOnSale)
              {
                Thickness margin = this.Margin;
                margin.Top += 10;
                this.Margin = margin;
                marginChanged = true;
              }
          }
      }
  }
