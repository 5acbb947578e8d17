/*
 * A clickable image control: the click of its inner button is raised again as the control's own
 * bubbling Click routed event, and ImgSrc is a dependency property so the image can be set or
 * bound from XAML.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
  /// <summary>
  /// Button that shows an image (ImgSrc)
  /// </summary>
  public partial class EasyImgButton
  {
    public EasyImgButton()
    {
      InitializeComponent();
      Cursor = Cursors.Hand;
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
      // The new event is raised with this control as its source, so Click handlers see the
      // EasyImgButton rather than the inner button.
      RaiseEvent(new RoutedEventArgs(EasyImgButton.ClickEvent, this));
    }
  }
}
