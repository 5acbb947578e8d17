/*
 * A clickable content control that tints an inner Button with a colored overlay. It uses one brush
 * while idle, another while hovered and a third while pressed, and it can also swap its Margin on
 * hover. The constructor applies a shared template and takes Btn and Overlay from it. Their mouse
 * and click events drive the overlay brush and re-raise Click and HoverChange as this control's
 * own bubbling routed events. Brushes are built from the color properties on Loaded, where ColShow
 * and ColHide replace the hover and idle brushes if they were set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace LorvoTia.Core.Controls
{
  /// <summary>
  /// EasyColorBtn.xaml 的交互逻辑
  /// </summary>
  public partial class EasyColorBtn : ContentControl
  {
    /// <summary>
    /// The template is shared by every instance and is loaded from the resource dictionary the
    /// first time a button is constructed.
    /// </summary>
    private static ControlTemplate _template;
    private Button Btn;
    private Border Overlay;

    private Brush DefaultBrush;
    private SolidColorBrush DownBrush;
    private SolidColorBrush HoverBrush;

    public EasyColorBtn()
    {
      InitializeComponent();
      Cursor = Cursors.Hand;
      HorizontalContentAlignment = HorizontalAlignment.Center;
      VerticalContentAlignment = VerticalAlignment.Center;

      // DefaultBrush, HoverBrush and DownBrush stay null until Loaded, unless a color setter ran
      // first.
      Loaded += EasyColorButton_Loaded;
    }

    /// <summary>
    /// applies the template of EasyColorBtn.xaml and takes Btn and Overlay from it
    /// </summary>
    private void InitializeComponent()
    {
      if (_template == null)
      {
        _template = (ControlTemplate)new ResourceDictionary { Source = new Uri("/Core;component/Controls/EasyColorBtn.xaml", UriKind.Relative) }["EasyColorBtnTemplate"];
      }
      Template = _template;
      ApplyTemplate();
      Btn = (Button)GetTemplateChild("Btn");
      Overlay = (Border)GetTemplateChild("Overlay");
      Btn.Click += Button_Click;
      Btn.MouseLeave += Btn_MouseLeave;
      Btn.MouseEnter += Btn_MouseEnter;
      Btn.PreviewMouseDown += Btn_MouseDown;
      Btn.PreviewMouseUp += Btn_MouseUp;
    }

    /// <summary>
    /// Builds the three brushes from the current property values. Values set in XAML or styles go
    /// through SetValue and skip the CLR setters, so this is where they take effect. ColShow and
    /// ColHide count only when their value source is not the default. For example, ColHide set to
    /// null gives a transparent idle overlay rather than ColorDefault.
    /// </summary>
    private void EasyColorButton_Loaded(object sender, RoutedEventArgs e)
    {
      DefaultBrush = new SolidColorBrush(ColorDefault);
      DownBrush = new SolidColorBrush(ColorDown);
      HoverBrush = new SolidColorBrush(ColorHover);
      if (DependencyPropertyHelper.GetValueSource(this, ColShowProperty).BaseValueSource != BaseValueSource.Default)
      {
        HoverBrush = new SolidColorBrush(ColShow);
      }
      if (DependencyPropertyHelper.GetValueSource(this, ColHideProperty).BaseValueSource != BaseValueSource.Default)
      {
        DefaultBrush = ColHide ?? new SolidColorBrush(System.Windows.Media.Colors.Transparent);
      }
      Overlay.Background = DefaultBrush;
      // A MarginHover set in XAML never runs its CLR setter, so it is copied into _MarginHover
      // here to turn hover margins on.
      if (DependencyPropertyHelper.GetValueSource(this, MarginHoverProperty).BaseValueSource != BaseValueSource.Default)
      {
        _MarginHover = MarginHover;
      }
    }

    public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click),
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyColorBtn));

    public event RoutedEventHandler Click
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    public static RoutedEvent HoverChangeEvent = EventManager.RegisterRoutedEvent("Hoverchange",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyColorBtn));

    public event RoutedEventHandler HoverChange
    {
      add { AddHandler(HoverChangeEvent, value); }
      remove { RemoveHandler(HoverChangeEvent, value); }
    }

    /// <summary>
    /// The default idle tint is black at alpha 125 of 255, roughly half transparent.
    /// </summary>
    public static readonly DependencyProperty ColorDefaultProperty = DependencyProperty.Register(
      nameof(ColorDefault), typeof(Color), typeof(EasyColorBtn), new PropertyMetadata(Color.FromArgb(125, 0, 0, 0)));

    public Color ColorDefault
    {
      get { return (Color) GetValue(ColorDefaultProperty); }
      // Only direct CLR assignment reaches this setter. The brush is rebuilt and shown at once,
      // unless the pointer is over the button; in that case the new brush appears on the next
      // mouse leave.
      set
      {
        SetValue(ColorDefaultProperty, value);
        DefaultBrush = new SolidColorBrush(ColorDefault);
        if (!IsHover)
        {
          Overlay.Background = DefaultBrush;
        }
      }
    }

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
      nameof(CornerRadius), typeof(CornerRadius), typeof(EasyColorBtn));

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius) GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>
    /// Tracked from Btn's enter and leave events. The color setters use it to decide whether to
    /// repaint the overlay right away.
    /// </summary>
    public bool IsHover { get; private set; }

    public static readonly DependencyProperty ImageIconProperty = DependencyProperty.Register(
      nameof(ImageIcon), typeof(ImageSource), typeof(EasyColorBtn));

    public ImageSource ImageIcon
    {
      get { return (ImageSource) GetValue(ImageIconProperty); }
      set { SetValue(ImageIconProperty, value); }
    }

    public static readonly DependencyProperty ColShowProperty = DependencyProperty.Register(
      nameof(ColShow), typeof(Color), typeof(EasyColorBtn));

    /// <summary>
    /// color shown while hovered (instead of ColorHover)
    /// </summary>
    public Color ColShow
    {
      get { return (Color) GetValue(ColShowProperty); }
      set { SetValue(ColShowProperty, value); }
    }

    public static readonly DependencyProperty ColHideProperty = DependencyProperty.Register(
      nameof(ColHide), typeof(Brush), typeof(EasyColorBtn));

    /// <summary>
    /// brush shown while not hovered (instead of ColorDefault); null: transparent
    /// </summary>
    public Brush ColHide
    {
      get { return (Brush) GetValue(ColHideProperty); }
      set { SetValue(ColHideProperty, value); }
    }

    public static readonly DependencyProperty GridWidthProperty = DependencyProperty.Register(
      nameof(GridWidth), typeof(double), typeof(EasyColorBtn), new PropertyMetadata(double.NaN));

    public double GridWidth
    {
      get { return (double) GetValue(GridWidthProperty); }
      set { SetValue(GridWidthProperty, value); }
    }

    public static readonly DependencyProperty GridHeightProperty = DependencyProperty.Register(
      nameof(GridHeight), typeof(double), typeof(EasyColorBtn), new PropertyMetadata(double.NaN));

    public double GridHeight
    {
      get { return (double) GetValue(GridHeightProperty); }
      set { SetValue(GridHeightProperty, value); }
    }

    public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
      nameof(ImageWidth), typeof(double), typeof(EasyColorBtn), new PropertyMetadata(double.NaN));

    public double ImageWidth
    {
      get { return (double) GetValue(ImageWidthProperty); }
      set { SetValue(ImageWidthProperty, value); }
    }

    public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
      nameof(ImageHeight), typeof(double), typeof(EasyColorBtn), new PropertyMetadata(double.NaN));

    public double ImageHeight
    {
      get { return (double) GetValue(ImageHeightProperty); }
      set { SetValue(ImageHeightProperty, value); }
    }

    public static readonly DependencyProperty ColorHoverProperty = DependencyProperty.Register(
      nameof(ColorHover), typeof(Color), typeof(EasyColorBtn));

    public Color ColorHover
    {
      get { return (Color) GetValue(ColorHoverProperty); }
      set
      {
        SetValue(ColorHoverProperty, value);
        HoverBrush = new SolidColorBrush(ColorHover);
        // The new hover brush is shown immediately only while the button is hovered.
        if (IsHover)
        {
          Overlay.Background = HoverBrush;
        }
      }
    }

    public static readonly DependencyProperty ColorDownProperty = DependencyProperty.Register(
      nameof(ColorDown), typeof(Color), typeof(EasyColorBtn));

    public Color ColorDown
    {
      get { return (Color) GetValue(ColorDownProperty); }
      set
      {
        SetValue(ColorDownProperty, value);
        // There is no repaint here, since DownBrush is shown only during the next press.
        DownBrush = new SolidColorBrush(ColorDown);
      }
    }

    public static readonly DependencyProperty MarginHoverProperty = DependencyProperty.Register(
      nameof(MarginHover), typeof(Thickness), typeof(EasyColorBtn), new PropertyMetadata());

    public Thickness MarginHover
    {
      get { return (Thickness) GetValue(MarginHoverProperty); }
      set
      {
        SetValue(MarginHoverProperty, value);
        _MarginHover = value;
      }
    }

    /// <summary>
    /// The idle margin restored on mouse leave. The getter falls back from an explicit value, to
    /// the margin captured on first hover, to the current Margin. The setter applies the value at
    /// once unless the button is sitting at its hover margin.
    /// </summary>
    public Thickness MarginDefault
    {
      get { return _MarginDefault ?? _MarginOrig ?? Margin; }
      set
      {
        _MarginDefault = value;
        if (Margin != _MarginHover)
        {
          Margin = _MarginDefault.Value;
        }
      }
    }

    /// <summary>
    /// A non-null value means hover margin swapping is on.
    /// </summary>
    private Thickness? _MarginHover;

    /// <summary>
    /// The margin captured at mouse enter when no MarginDefault is set. For example, with Margin 4
    /// and MarginHover 2, enter stores 4 and sets 2, and leave puts back 4. Later enters keep
    /// reading 4 rather than the hover margin.
    /// </summary>
    private Thickness? _MarginOrig;

    private Thickness? _MarginDefault;

    protected virtual void OnClick()
    {
      RoutedEventArgs routedEventArgs = new RoutedEventArgs(EasyColorBtn.ClickEvent, this);
      RaiseEvent(routedEventArgs);
    }

    /// <summary>
    /// Re-raises the inner Button's click as this control's Click, with this control as the source.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      OnClick();
    }

    protected virtual void OnHoverChange()
    {
      RoutedEventArgs routedEventArgs = new RoutedEventArgs(EasyColorBtn.HoverChangeEvent, this);
      RaiseEvent(routedEventArgs);
    }

    private void Btn_MouseLeave(object sender, MouseEventArgs e)
    {
      IsHover = false;
      Overlay.Background = DefaultBrush;
      // The idle margin is restored only when hover margins are on.
      if (_MarginHover != null)
      {
        Margin = MarginDefault;
      }
      OnHoverChange();
    }

    private void Btn_MouseEnter(object sender, MouseEventArgs e)
    {
      IsHover = true;
      Overlay.Background = HoverBrush;
      if (_MarginHover != null)
      {
        // This must run before Margin is overwritten so that the pre-hover margin is the one
        // captured.
        _MarginOrig = MarginDefault;
        Margin = _MarginHover.Value;
      }
      OnHoverChange();
    }

    /// <summary>
    /// The wiring uses the tunneling Preview events because Button handles the left-button press
    /// itself and marks it handled. The bubbling MouseDown would therefore never arrive.
    /// </summary>
    private void Btn_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Overlay.Background = DownBrush;
    }

    /// <summary>
    /// The overlay always goes back to the hover brush, and a later mouse leave resets it to the
    /// idle brush.
    /// </summary>
    private void Btn_MouseUp(object sender, MouseButtonEventArgs e)
    {
      Overlay.Background = HoverBrush;
    }
  }
}
