/*
 * A check box drawn as a background border plus a check glyph, whose look is animated rather than
 * switched. Clicking flips IsChecked. The dependency-property callback then animates to the new
 * state and raises the bubbling CheckedChanged event. Mouse enter and leave only update the
 * _isHovered flag and re-run the same animation. AnimateToState is therefore the one place that
 * maps the pair (checked, hovered) to colors, opacity and scale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LorvoTia.Core.Controls
{
  public partial class CheckMark : UserControl
  {
    // ── Colors ────────────────────────────────────────────────────
    private static readonly Color _colorUnchecked = Colors.GreyLight;
    private static readonly Color _colorChecked = Colors.Yellow;
    private static readonly Color _colorHover = (Color) ColorConverter.ConvertFromString("#ebebeb");
    private static readonly Color _colorCheckedHover = Colors.YellowHover;
    private static readonly Color _checkColorUnchecked = (Color) ColorConverter.ConvertFromString("#999999");
    private static readonly Color _checkColorChecked = (Color) ColorConverter.ConvertFromString("#444444");

    // ── Animation duration ────────────────────────────────────────
    private static readonly Duration _animDuration = new Duration(System.TimeSpan.FromMilliseconds(200));

    // ── State ─────────────────────────────────────────────────────
    private bool _isHovered;

    // ── Dependency Properties ─────────────────────────────────────
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(CheckMark),
            new PropertyMetadata(false, OnIsCheckedChanged));

    // ── Routed Event ──────────────────────────────────────────────
    public static readonly RoutedEvent CheckedChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(CheckedChanged),
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckMark));

    public event RoutedEventHandler CheckedChanged
    {
      add => AddHandler(CheckedChangedEvent, value);
      remove => RemoveHandler(CheckedChangedEvent, value);
    }

    public bool IsChecked
    {
      get => (bool) GetValue(IsCheckedProperty);
      set => SetValue(IsCheckedProperty, value);
    }

    // ─────────────────────────────────────────────────────────────
    public CheckMark()
    {
      InitializeComponent();
    }

    // ── Property Changed ──────────────────────────────────────────
    private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // This runs for programmatic sets and bindings as well as clicks. WPF calls it only when the
      // value actually changes, so setting the same value again neither animates nor raises
      // CheckedChanged.
      var s = (CheckMark) d;
      // The glyph bounces only when the box turns on. For example, false→true pops the glyph to
      // 1.25 and back to 1.0, while true→false just shrinks it to 0.75, or 0.85 if hovered.
      s.AnimateToState(bounce: (bool) e.NewValue);
      s.RaiseEvent(new RoutedEventArgs(CheckedChangedEvent));
    }

    // ── Animation ─────────────────────────────────────────────────
    private void AnimateToState(bool bounce = false)
    {
      Color bgTarget, csTarget;
      double fgOpacity, scaleTarget;

      // Checked uses full opacity and scale 1.0, and hover changes only the background. Unchecked
      // shows a faded glyph at 0.5 opacity and 0.75 scale, raised to 0.7 and 0.85 while hovered.
      if (IsChecked)
      {
        bgTarget = _isHovered ? _colorCheckedHover : _colorChecked;
        csTarget = _checkColorChecked;
        fgOpacity = 1.0;
        scaleTarget = 1.0;
      }
      else
      {
        bgTarget = _isHovered ? _colorHover : _colorUnchecked;
        csTarget = _checkColorUnchecked;
        fgOpacity = _isHovered ? 0.7 : 0.5;
        scaleTarget = _isHovered ? 0.85 : 0.75;
      }

      var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };

      // 背景色
      var bgAnim = new ColorAnimation(bgTarget, _animDuration) { EasingFunction = ease };
      // A new unfrozen brush is built from the color shown right now, because a brush from XAML
      // resources can be frozen and a frozen brush cannot be animated. Starting from the displayed
      // color also lets an interrupted transition carry on without a jump.
      BackBorder.Background = new SolidColorBrush(((SolidColorBrush) BackBorder.Background).Color);
      BackBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, bgAnim);

      // 对勾颜色
      var caAnim = new ColorAnimation(csTarget, _animDuration) { EasingFunction = ease };
      CheckText.Foreground = new SolidColorBrush(((SolidColorBrush) CheckText.Foreground).Color);
      CheckText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, caAnim);

      // 对勾透明度
      var opAnim = new DoubleAnimation(fgOpacity, _animDuration) { EasingFunction = ease };
      CheckText.BeginAnimation(OpacityProperty, opAnim);

      // 缩放
      var scaleAnim = new DoubleAnimation(scaleTarget, _animDuration) { EasingFunction = ease };
      // The bounce keyframes ignore scaleTarget and always end at 1.0, which is the checked
      // target. They spend 100 ms going out to 1.25, then 100 ms coming back.
      if (bounce)
      {
        var kf = new DoubleAnimationUsingKeyFrames();
        kf.KeyFrames.Add(new EasingDoubleKeyFrame(1.25, KeyTime.FromPercent(0.5),
            new QuadraticEase { EasingMode = EasingMode.EaseOut }));
        kf.KeyFrames.Add(new EasingDoubleKeyFrame(1.0, KeyTime.FromPercent(1.0),
            new QuadraticEase { EasingMode = EasingMode.EaseIn }));
        kf.Duration = _animDuration;
        CheckScale.BeginAnimation(ScaleTransform.ScaleXProperty, kf);
        CheckScale.BeginAnimation(ScaleTransform.ScaleYProperty, kf);
      }
      else
      {
        CheckScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
        CheckScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
      }
    }

    // ── Events ────────────────────────────────────────────────────
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The press is marked handled so it does not bubble on to parent elements.
      IsChecked = !IsChecked;
      e.Handled = true;
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
      _isHovered = true;
      // There is no bounce here, so hovering a checked box keeps scale 1.0 and only shifts colors.
      AnimateToState();
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
      _isHovered = false;
      AnimateToState();
    }
  }
}
