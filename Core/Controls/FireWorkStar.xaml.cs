using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for FireWorkStar.xaml
    /// </summary>
    public partial class FireWorkStar : UserControl
    {
        // seed the Random class with the current time (otherwise it returns the same value all the time)
        Random random = new Random((int)DateTime.Now.Ticks);
        public FireWorkStar()
        {
            InitializeComponent();
            Loaded += FireWorkStar_Loaded;
        }

        private void FireWorkStar_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = random.Next(5, 12) * 0.1;
            var scaleTrans = new ScaleTransform()
            {
                ScaleX = scale,
                ScaleY = scale
            };

            var rotation = new RotateTransform()
            {
                Angle = random.Next(0, 360)
            };

            var transGroup = new TransformGroup();
            transGroup.Children.Add(scaleTrans);
            transGroup.Children.Add(rotation);

            Main.RenderTransform = transGroup; 

            // Set gradient colors
            StartColor.Offset = random.Next(-50, 50) * 0.01;
        }
    }
}
