using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
  /// <summary>
  /// Button that shows an image (ImgSrc); slightly transparent while not hovered
  /// </summary>
  public partial class EasyImgButton
  {
    public EasyImgButton()
    {
      InitializeComponent();
      Cursor = Cursors.Hand;
      Opacity = 0.85;
      MouseEnter += (s, e) => Opacity = 1.0;
      MouseLeave += (s, e) => Opacity = 0.85;
    }

    public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click),
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyImgButton));

    public event RoutedEventHandler Click
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    public static readonly DependencyProperty ImgSrcProperty = DependencyProperty.Register(
      nameof(ImgSrc), typeof(ImageSource), typeof(EasyImgButton));

    public ImageSource ImgSrc
    {
      get { return (ImageSource) GetValue(ImgSrcProperty); }
      set { SetValue(ImgSrcProperty, value); }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      RaiseEvent(new RoutedEventArgs(EasyImgButton.ClickEvent, this));
    }
  }
}
