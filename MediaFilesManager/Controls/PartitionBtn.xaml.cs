/*
 * Draws one partition as a toggle-style button that shows the partition's name and size and keeps
 * its position in the partition list. Clicking an unpressed button marks it pressed and raises a
 * bubbling Click routed event for the owning control; clicking a pressed one does nothing. Setting
 * Pressed from outside restyles the button, and hover changes restyle it as well.
 */
namespace MediaFilesManager.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using LorvoTia.Core;
    using Colors = LorvoTia.Core.Colors;

    /// <summary>
    /// Interaction logic for PartitionBtn.xaml
    /// </summary>
    public partial class PartitionBtn : UserControl {
        /// <summary>
        /// Position of the partition in the owner's list, fixed at construction and read back by
        /// the owner's click handler.
        /// </summary>
        public readonly int Index;
        /// <summary>
        /// Bubbling routed event, raised only when an unpressed button is clicked.
        /// </summary>
        public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PartitionBtn)
        );

        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Dependency properties filled from the partition in the constructor; "Name" and "Size"
        /// are only their defaults.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            "Caption",
            typeof(string),
            typeof(PartitionBtn),
            new PropertyMetadata("Name")
        );

        public string Caption {
            get { return (string)this.GetValue(CaptionProperty); }
            set { this.SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size",
            typeof(string),
            typeof(PartitionBtn),
            new PropertyMetadata("Size")
        );

        public string Size {
            get { return (string)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }

        private bool _pressed;
        /// <summary>
        /// Setting Pressed always restyles the button, even when the value is unchanged.
        /// </summary>
        public bool Pressed {
            get { return _pressed; }
            set {
                _pressed = value;
                SetButtonState();
            }
        }

        /// <summary>
        /// The partition is only read here; the button keeps just its display strings and the
        /// index.
        /// </summary>
        public PartitionBtn(MediaPartition partition, int index) {
            Index = index;
            Caption = partition.DisplayName;
            Size = partition.DisplaySize;
            InitializeComponent();
        }

        /// <summary>
        /// Pressed: full opacity, bright in both states, dark labels. Unpressed: half opacity, dark
        /// with bright on hover, and labels that are bright unless hovered.
        /// </summary>
        private void SetButtonState() {
            if (_pressed) {
                Button.Opacity = 1;
                Button.ColorDefault = Colors.BackgroundBright;
                Button.ColorHover = Colors.BackgroundBright;
                if (Button.IsHover) {
                    LabelBig.Foreground = Brushs.Dark;
                    LabelSmall.Foreground = Brushs.Dark;
                } else {
                    LabelBig.Foreground = Brushs.Dark;
                    LabelSmall.Foreground = Brushs.Dark;
                }
            } else {
                Button.Opacity = 0.5;
                Button.ColorDefault = Colors.BackgroundDark;
                Button.ColorHover = Colors.BackgroundBright;
                if (Button.IsHover) {
                    LabelBig.Foreground = Brushs.Dark;
                    LabelSmall.Foreground = Brushs.Dark;
                } else {
                    LabelBig.Foreground = Brushs.Bright;
                    LabelSmall.Foreground = Brushs.Bright;
                }
            }
        }

        /// <summary>
        /// Only an unpressed button reacts: it becomes pressed at once and raises Click, after
        /// which the owner sets Pressed on every button.
        /// </summary>
        private void EasyColorButton_Click(object sender, RoutedEventArgs e) {
            if (!Pressed) {
                Pressed = !Pressed;
                RoutedEventArgs newEventArgs = new RoutedEventArgs(PartitionBtn.ClickEvent, this);
                this.RaiseEvent(newEventArgs);
            }
        }

        private void EasyColorBtn_HoverChange(object sender, RoutedEventArgs e) {
            SetButtonState();
        }
    }
}
