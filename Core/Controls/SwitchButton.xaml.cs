/*
 * Draws an on/off toggle whose width is kept at twice its height, with a round knob that slides
 * between the ends of a rounded track and a text label on the free side. Geometry is computed in
 * the size handler, which also sets _layoutReady; until then, changes to IsChecked or IsLocked
 * only store the value. User clicks toggle IsChecked with a short animation, while other
 * assignments snap instantly. A locked switch shows a lock icon, is forced off and ignores
 * toggling, but still raises the bubbling Click event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LorvoTia.Core.Controls
{
    public partial class SwitchButton : UserControl
    {
        /// <summary>
        /// The event bubbles, so handlers on ancestor elements also receive clicks from this
        /// switch.
        /// </summary>
        public static RoutedEvent ClickEvent = EventManager
            .RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SwitchButton));

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Changes go through OnIsCheckedChanged, which animates or snaps depending on
        /// _animateNextChange.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(SwitchButton),
            new PropertyMetadata(false, OnIsCheckedChanged));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
            nameof(IsLocked),
            typeof(bool),
            typeof(SwitchButton),
            new PropertyMetadata(false, OnIsLockedChanged));

        public bool IsLocked
        {
            get => (bool)GetValue(IsLockedProperty);
            set => SetValue(IsLockedProperty, value);
        }

        private static readonly Color _trackOn =
            Colors.Green;
        private static readonly Brush _textOn =
            Brushs.Bright;
        private static readonly Color _trackOff =
            Colors.SwitchTrack;
        private static readonly Color _trackBorderOff =
            Colors.SwitchBorder;
        private static readonly Color _trackLocked = (Color)ColorConverter.ConvertFromString("#e0e0e0");
        private static readonly Color _trackBorderOn = (Color)ColorConverter.ConvertFromString("#008a38");
        private static readonly Brush _textOff =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaaaaa"));

        /// <summary>
        /// This is the shared length for the knob slide and both colour fades.
        /// </summary>
        private static readonly Duration _animDuration = new Duration(TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Set once the first non-zero size has laid out the parts. Before that, visual updates are
        /// skipped because the geometry depends on ActualHeight.
        /// </summary>
        private bool _layoutReady;
        /// <summary>
        /// True only while a click toggles IsChecked, so only user clicks animate and programmatic
        /// changes snap.
        /// </summary>
        private bool _animateNextChange;

        static SwitchButton()
        {
            // The brush created here is static and shared by every instance, so it is frozen; a
            // frozen brush cannot be modified and can be shared across threads.
            _textOff.Freeze();
        }

        public SwitchButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All part sizes scale from the control height, and the current state is then applied
        /// instantly. Example: a height of 30 sets width 60, track and knob 30 high with radius 15,
        /// and a label font of 9.6.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double h = this.ActualHeight;
            if (h <= 0)
            {
                return;
            }
            this.Width = h * 2;

            double trackHeight = h;
            Track.Height = trackHeight;
            Track.CornerRadius = new CornerRadius(trackHeight / 2);

            double knobSize = h;
            Knob.Width = knobSize;
            Knob.Height = knobSize;
            Knob.CornerRadius = new CornerRadius(knobSize / 2);

            /* label font — smaller than track height */
            LabelText.FontSize = h * 0.32;

            /* lock icon — fits inside knob */
            double iconFullW = h * 0.46;
            double iconFullH = h * 0.32;
            // Example at height 30: the lock is 13.8 by 9.6, the stroke is max(2, 1.95) = 2 and
            // the corner is max(2, 1.5) = 2.
            double strokeThick = Math.Max(2, h * 0.065);
            double badgeRadius = Math.Max(2, h * 0.050);

            /* shackle: rounded ring above the body */
            double shackleDiameter = iconFullW - 6;
            // The ring is taller than it is wide (7.8 by 10.92 at height 30), and the body is
            // pushed down by half the ring height, so the lock icon stands 5.46 + 9.6 = 15.06
            // tall.
            double shackleHeight = shackleDiameter * 1.4;
            double shackleCornerRadius = shackleDiameter / 2;

            LockIcon.Width = iconFullW;
            LockIcon.Height = shackleHeight / 2 + iconFullH;

            /* shackle ring */
            LockShackle.Width = shackleDiameter;
            LockShackle.Height = shackleHeight;
            LockShackle.CornerRadius = new CornerRadius(shackleCornerRadius);
            LockShackle.BorderThickness = new Thickness(strokeThick);
            LockShackle.Margin = new Thickness(0, 0, 0, 0);

            /* body rectangle */
            LockBody.Width = iconFullW;
            LockBody.Height = iconFullH;
            LockBody.CornerRadius = new CornerRadius(badgeRadius);
            LockBody.Margin = new Thickness(0,
                                           shackleHeight / 2,
                                           0, 0);

            LockText.FontSize = h * 0.15;

            // The flag is set before the instant refresh, which would otherwise return early.
            _layoutReady = true;
            UpdateVisualInstant();
        }

        /// <summary>
        /// Changes made before the first size pass return here, and the size handler later applies
        /// the stored value.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (SwitchButton)d;
            if (!s._layoutReady)
            {
                return;
            }

            if (s._animateNextChange)
            {
                s.AnimateToState();
            }
            else
            {
                s.UpdateVisualInstant();
            }
        }

        /// <summary>
        /// This runs even before layout, so a switch locked early is still forced off. That nested
        /// IsChecked change snaps, since _animateNextChange is false outside a click.
        /// </summary>
        private static void OnIsLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (SwitchButton)d;

            /* if just locked while switch is on → reset back to off */
            if ((bool)e.NewValue && s.IsChecked)
            {
                s.IsChecked = false;
            }

            if (s._layoutReady)
            {
                s.UpdateVisualInstant();
            }
        }

        /// <summary>
        /// Cancels any running knob animation so the plain Margin assignment takes effect. It then
        /// sets the knob position, track and border colours, label and lock visibility from the
        /// current property values.
        /// </summary>
        private void UpdateVisualInstant()
        {
            if (!_layoutReady)
            {
                return;
            }

            Knob.BeginAnimation(MarginProperty, null);

            double h = this.ActualHeight;
            // This is the right-end knob offset: width minus one knob diameter, so 60 - 30 = 30 at
            // height 30.
            double maxMargin = this.Width - h;
            double targetLeft = IsChecked ? maxMargin : 0;
            Knob.Margin = new Thickness(targetLeft, 0, 0, 0);

            // Locked takes precedence over checked for the track fill, while the border follows
            // only IsChecked.
            Color trackColor = IsLocked ? _trackLocked
                              : IsChecked ? _trackOn
                              : _trackOff;
            Track.Background = new SolidColorBrush(trackColor);

            Color borderColor = IsChecked ? _trackBorderOn : _trackBorderOff;
            Track.BorderBrush = new SolidColorBrush(borderColor);

            UpdateLabelText();
            ApplyLockedVisual();
        }

        /// <summary>
        /// Slides the knob and fades the track and border to the new state. It uses only the on and
        /// off colours because a click never toggles a locked switch, and it does not touch lock
        /// visibility.
        /// </summary>
        private void AnimateToState()
        {
            if (!_layoutReady)
            {
                return;
            }

            double h = this.ActualHeight;
            double maxMargin = this.Width - h;

            var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };

            var slideAnim = new ThicknessAnimation(
                new Thickness(IsChecked ? maxMargin : 0, 0, 0, 0),
                _animDuration)
            {
                EasingFunction = ease
            };
            Knob.BeginAnimation(MarginProperty, slideAnim);

            var colorAnim = new ColorAnimation(
                IsChecked ? _trackOn : _trackOff,
                _animDuration)
            {
                EasingFunction = ease
            };
            // A fresh brush starting from the current colour gives the fade an animatable brush
            // that begins where the track is. The cast relies on UpdateVisualInstant having set
            // solid brushes before _layoutReady allowed this path.
            Track.Background = new SolidColorBrush(((SolidColorBrush)Track.Background).Color);
            Track.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);

            var borderColorAnim = new ColorAnimation(
                IsChecked ? _trackBorderOn : _trackBorderOff,
                _animDuration)
            {
                EasingFunction = ease
            };
            Track.BorderBrush = new SolidColorBrush(((SolidColorBrush)Track.BorderBrush).Color);
            Track.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, borderColorAnim);

            UpdateLabelText();
        }

        /// <summary>
        /// Places the label on the side the knob does not cover. Example at height 30: ON sits at
        /// margin 7.5 on the left, and OFF at 30 + 30 * 0.15 = 34.5, just right of the knob.
        /// </summary>
        private void UpdateLabelText()
        {
            double h = this.ActualHeight;
            if (IsChecked)
            {
                LabelText.Text = "ON";
                LabelText.Foreground = _textOn;
                double margin = h * 0.25;
                LabelText.Margin = new Thickness(margin, -2, 0, 0);
            }
            else
            {
                LabelText.Text = "OFF";
                LabelText.Foreground = _textOff;
                double margin = h + (this.Width - h) * 0.15;
                LabelText.Margin = new Thickness(margin, -2, 0, 0);
            }
        }

        private void ApplyLockedVisual()
        {
            if (IsLocked)
            {
                LockIcon.Visibility = Visibility.Visible;
            }
            else
            {
                LockIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A disabled switch ignores the press. A locked one keeps its state but still raises
        /// Click, and marking the mouse event handled stops it from bubbling further.
        /// </summary>
        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (!IsLocked)
            {
                // The flag is reset right after the assignment because the change callback runs
                // synchronously inside it.
                _animateNextChange = true;
                IsChecked = !IsChecked;
                _animateNextChange = false;
            }

            // announce click this way for the consumer of UserControl
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }
    }
}
