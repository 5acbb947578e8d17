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
        // unseeded: each star gets a seed of its own (the stars of one burst are made within the same clock tick)
        Random random = new Random();
        public FireWorkStar()
        {
            InitializeComponent();
            Loaded += FireWorkStar_Loaded;
        }

        private void FireWorkStar_Loaded(object sender, RoutedEventArgs e)
        {
            // Next(5, 12) yields 5 to 11, so the scale runs from 0.5 to 1.1.
            double scale = random.Next(5, 12) * 0.1;
            var scaleTrans = new ScaleTransform()
            {
                ScaleX = scale,
                ScaleY = scale
            };

            // 0 to 359 degrees.
            var rotation = new RotateTransform()
            {
                Angle = random.Next(0, 360)
            };

            var transGroup = new TransformGroup();
            transGroup.Children.Add(scaleTrans);
            transGroup.Children.Add(rotation);

            // Set on Main, not on the star itself, because Firework puts its own
            // TranslateTransform group on the star's RenderTransform and animates it.
            Main.RenderTransform = transGroup; 

            // Set gradient colors
            StartColor.Offset = random.Next(-50, 50) * 0.01;
        }
    }
}
