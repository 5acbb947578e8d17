/*
 * Draws a progress ring. Any change of Min, Max or Value, and any resize, calls UpdateRing, which
 * clamps the value's share of the range, writes the rounded percentage and moves the arc's end
 * point around the circle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Small progress ring (the plain sibling of RadialProgressBig): arc from Min to Max, percentage in the middle
    /// </summary>
    public partial class RadialProgress : UserControl
    {
        /// <summary>
        /// Half of this width is taken off the radius, so a stroke this wide stays inside the
        /// control.
        /// </summary>
        private const double StrokeWidth = 6;

        public RadialProgress()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            nameof(Min), typeof(double), typeof(RadialProgress), new PropertyMetadata(0.0, OnValueChanged));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            nameof(Max), typeof(double), typeof(RadialProgress), new PropertyMetadata(100.0, OnValueChanged));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(RadialProgress), new PropertyMetadata(0.0, OnValueChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(RadialProgress), new PropertyMetadata(Color.FromRgb(0x16, 0x7F, 0xC6)));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// shows only the ring, no percentage
        /// </summary>
        public void HideText()
        {
            ProgressText.Visibility = Visibility.Collapsed;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadialProgress)d).UpdateRing();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRing();
        }

        private void UpdateRing()
        {
            double range = Max - Min;
            // A range of zero or less (Max <= Min) gives 0. Example: Min 0, Max 200 and Value 50
            // give 0.25, shown as "25%".
            double share = range > 0 ? Math.Max(0, Math.Min(1, (Value - Min) / range)) : 0;
            ProgressText.Text = Math.Round(share * 100) + "%";
            // Half the smaller side minus half the stroke, never negative. A 40x40 control gives
            // 20 - 3 = 17.
            double radius = Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - StrokeWidth / 2);
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            // Capped just below a full turn because an arc whose end equals its start draws
            // nothing, so 100% would otherwise show no ring.
            double angle = Math.Min(share, 0.9999) * 2 * Math.PI;
            Figure.StartPoint = new Point(center.X, center.Y - radius);
            // The angle runs clockwise from the top. Screen y grows downward, hence the minus cos.
            // At 0.25 the end point is (center.X + radius, center.Y).
            Arc.Point = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            Arc.Size = new Size(radius, radius);
            // Past half the circle the long way round must be taken, or the arc would follow the
            // shorter path.
            Arc.IsLargeArc = share > 0.5;
            // At 0 the start and end points coincide, so the ring is hidden instead of drawn.
            Ring.Visibility = share > 0 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
