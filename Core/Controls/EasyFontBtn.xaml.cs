/*
 * A text button whose label color changes between an idle, a hovered and a pressed color. It
 * re-raises clicks and hover changes as its own bubbling Click and HoverChange routed events.
 * MainLabel comes from the XAML part. The brushes are built on Loaded from the color properties,
 * and the color setters rebuild a brush at once when assigned through the CLR property.
 * SetAsOldSchoolLinkBtn turns the button into an underlined link with a trailing arrow.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
  /// <summary>
  /// EasyFontBtn.xaml 的交互逻辑
  /// </summary>
  public partial class EasyFontBtn
  {
    /// <summary>
    /// This flag guards SetAsOldSchoolLinkBtn so the arrow and underline are added only once.
    /// </summary>
    private bool setAsOldSchoolLinkBtn = false;

    private SolidColorBrush DefaultBrush;
    private SolidColorBrush DownBrush;
    private SolidColorBrush HoverBrush;

    public EasyFontBtn()
    {
      InitializeComponent();
      Cursor = Cursors.Hand;

      Loaded += EasyFontButton_Loaded;
    }

    /// <summary>
    /// Picks up colors set in XAML or styles, which go through SetValue and never run the CLR
    /// setters. Until this runs, the brushes are null unless a setter ran first.
    /// </summary>
    private void EasyFontButton_Loaded(object sender, RoutedEventArgs e)
    {
      DefaultBrush = new SolidColorBrush(ColorDefault);
      DownBrush = new SolidColorBrush(ColorDown);
      HoverBrush = new SolidColorBrush(ColorHover);
    }

    public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click),
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyFontBtn));

    public event RoutedEventHandler Click
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    public static RoutedEvent HoverChangeEvent = EventManager.RegisterRoutedEvent("Hoverchange",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyFontBtn));

    public event RoutedEventHandler HoverChange
    {
      add { AddHandler(HoverChangeEvent, value); }
      remove { RemoveHandler(HoverChangeEvent, value); }
    }

    public static readonly DependencyProperty ColorDefaultProperty = DependencyProperty.Register(
        nameof(ColorDefault), typeof(Color), typeof(EasyFontBtn), new PropertyMetadata(Colors.Dark));

    public TextTrimming TextTrimming
    {
      get { return (TextTrimming) GetValue(TextTrimmingProperty); }
      set { SetValue(TextTrimmingProperty, value); }
    }

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
      nameof(Text), typeof(string), typeof(EasyFontBtn));

    public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(
      nameof(TextTrimming), typeof(TextTrimming), typeof(EasyFontBtn), new PropertyMetadata(TextTrimming.None));

    public string Text
    {
      get { return (string) GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    public Color ColorDefault
    {
      get { return (Color) GetValue(ColorDefaultProperty); }
      set
      {
        SetValue(ColorDefaultProperty, value);
        DefaultBrush = new SolidColorBrush(ColorDefault);
        // The new idle brush is shown now only if the pointer is not over the button; otherwise it
        // appears on the next leave.
        if (!IsHover)
        {
          MainLabel.Foreground = DefaultBrush;
        }
      }
    }

    public bool IsHover { get; private set; }

    /// <summary>
    /// Appends " »" to Text and underlines MainLabel, and calling it again does nothing. For
    /// example, "More" becomes "More »" once, and an unset Text becomes just " »".
    /// </summary>
    public void SetAsOldSchoolLinkBtn()
    {
      if (!setAsOldSchoolLinkBtn)
      {
        setAsOldSchoolLinkBtn = true;
        Text += " »";
        // A fresh collection is assigned first so that Add has a collection to work on, whatever
        // the label held before.
        MainLabel.TextDecorations = new TextDecorationCollection();
        MainLabel.TextDecorations.Add(System.Windows.TextDecorations.Underline);
      }
    }

    public static readonly DependencyProperty ColorHoverProperty = DependencyProperty.Register(
      nameof(ColorHover), typeof(Color), typeof(EasyFontBtn), new PropertyMetadata(Colors.Foreground));

    public Color ColorHover
    {
      get { return (Color) GetValue(ColorHoverProperty); }
      set
      {
        SetValue(ColorHoverProperty, value);
        HoverBrush = new SolidColorBrush(ColorHover);
        // The new hover brush repaints immediately only while the button is hovered.
        if (IsHover)
        {
          MainLabel.Foreground = HoverBrush;
        }
      }
    }

    public static readonly DependencyProperty ColorDownProperty = DependencyProperty.Register(
      nameof(ColorDown), typeof(Color), typeof(EasyFontBtn), new PropertyMetadata(Colors.Dark));

    public Color ColorDown
    {
      get { return (Color) GetValue(ColorDownProperty); }
      set
      {
        SetValue(ColorDownProperty, value);
        // The new DownBrush is used from the next press on.
        DownBrush = new SolidColorBrush(ColorDown);
      }
    }

    protected virtual void OnClick()
    {
      RoutedEventArgs routedEventArgs = new RoutedEventArgs(EasyFontBtn.ClickEvent, this);
      RaiseEvent(routedEventArgs);
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      OnClick();
    }

    protected virtual void OnHoverChange()
    {
      RoutedEventArgs routedEventArgs = new RoutedEventArgs(EasyFontBtn.HoverChangeEvent, this);
      RaiseEvent(routedEventArgs);
    }

    private void Btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      IsHover = false;
      MainLabel.Foreground = DefaultBrush;
      OnHoverChange();
    }

    private void Btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      IsHover = true;
      MainLabel.Foreground = HoverBrush;
      OnHoverChange();
    }

    /// <summary>
    /// The pressed color lasts until mouse up, which switches the label to the hover color.
    /// </summary>
    private void Btn_MouseDown(object sender, MouseButtonEventArgs e)
    {
      MainLabel.Foreground = DownBrush;
    }

    private void Btn_MouseUp(object sender, MouseButtonEventArgs e)
    {
      MainLabel.Foreground = HoverBrush;
    }
  }
}
