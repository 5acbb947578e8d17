/*
 * Draws a circular progress ring whose filled arc, centre number and marquee storyboard follow a
 * 0–100 Value, and shows fixed end states (tick image, "!", "?", blank). Geometry is rebuilt from
 * the MainGrid size on load, on resize and when ProgressBarWidth changes; each path then ends in
 * UpdateProgressBar, which sets the text, starts or stops the storyboard and moves the arc end
 * with SetEndPointPos. _radiusX, _radiusY and _marqueeAnimationRunning are shared by these steps,
 * so BuildLayout must have run with a non-zero size before the arc points mean anything. Other
 * threads report progress through SetProgressDispatched, which runs the update on the control's
 * dispatcher.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for RadialProgressBig.xaml
    /// </summary>
    public partial class RadialProgressBig : UserControl
    {
        #region Fields
        /// <summary>
        /// Mirrors whether PathStoryBoard has been begun and not yet stopped, so Begin and Stop are
        /// each issued once per run.
        /// </summary>
        bool _marqueeAnimationRunning;
        /// <summary>
        /// Set on the first Loaded event; later Loaded events, and IsVisibleChanged before loading,
        /// do nothing.
        /// </summary>
        bool AlreadyLoaded;
        /// <summary>
        /// Half of MainGrid's actual width and height, stored by BuildLayout and used as the ring
        /// centre and radii; both stay 0 until the grid has a size.
        /// </summary>
        double _radiusX;
        double _radiusY;
        /// <summary>
        /// Set by the SetState methods so the first load does not overwrite a state chosen
        /// beforehand with the "?" state.
        /// </summary>
        bool StateAlreadySet;
        #endregion

        /// <summary>
        /// Matches SetProgressInternal so it can be queued on the Dispatcher with an object[] of
        /// arguments.
        /// </summary>
        private delegate void Delegate_SetProgress(double value, string text);

        #region Constructors
        public RadialProgressBig()
        {
            InitializeComponent();
            // The rings stay hidden until BuildLayout has sized their arcs, so half-built geometry
            // is never shown.
            this.innerRing.Visibility = Visibility.Hidden;
            this.outerRing.Visibility = Visibility.Hidden;
            Loaded += RadialProgressBig_Loaded;
            Unloaded += RadialProgressBig_Unloaded;
        }

        private void RadialProgressBig_Unloaded(object sender, RoutedEventArgs e)
        {
            StopMarqueeAnimation();
        }
        #endregion

        #region dependency properties
        public static readonly DependencyProperty ProgressBarWidthProperty = DependencyProperty.Register(
            "ProgressBarWidth",
            typeof(double),
            typeof(RadialProgressBig), new PropertyMetadata(8.0));

        public double ProgressBarWidth
        {
            get { return (double)GetValue(ProgressBarWidthProperty); }
            // Negative widths are ignored; an accepted width rebuilds the rings, gradient offsets
            // and arc end.
            set
            {
                if (value >= 0)
                {
                    SetValue(ProgressBarWidthProperty, value);
                    BuildLayout();
                    UpdateProgressBar();
                }
            }
        }

        /// <summary>
        /// The validate callback rejects values outside 0–100 when they are set, and the change
        /// callback refreshes the display for values set by binding, style or animation.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(RadialProgressBig), new PropertyMetadata(0.0, (d, e) =>
            {
                // as the setter does, for a value that a binding, style or animation sets past it
                ((RadialProgressBig)d).ProgressPercentBlock.Text = "%";
                ((RadialProgressBig)d).UpdateProgressBar();
            }), value => (double)value >= 0 && (double)value <= 100);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                // Out-of-range values are dropped here without reaching SetValue, so the validate
                // callback never throws for this setter.
                if (value >= 0 && value <= 100)
                {
                    SetValue(ValueProperty, value);
                    ProgressPercentBlock.Text = "%";
                    UpdateProgressBar();
                }
            }
        }

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush",
            typeof(Brush),
            typeof(RadialProgressBig), new PropertyMetadata(Brushs.Green));

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set
            {
                SetValue(BrushProperty, value);
            }
        }

        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register(
            "TextBrush",
            typeof(Brush),
            typeof(RadialProgressBig), new PropertyMetadata(Brushs.GreyDark));

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set
            {
                SetValue(TextBrushProperty, value);
            }
        }

        public static readonly DependencyProperty CurrentTextBrushProperty = DependencyProperty.Register(
            "CurrentTextBrush",
            typeof(Brush),
            typeof(RadialProgressBig), new PropertyMetadata(Brushs.GreyDark));
        public Brush CurrentTextBrush
        {
            get { return (Brush)GetValue(CurrentTextBrushProperty); }
            set
            {
                SetValue(CurrentTextBrushProperty, value);
            }
        }

        public static readonly DependencyProperty BrushColorProperty = DependencyProperty.Register(
            "BrushColor",
            typeof(Color),
            typeof(RadialProgressBig), new PropertyMetadata(Colors.Green));

        public Color BrushColor
        {
            get { return (Color)GetValue(BrushColorProperty); }
            set
            {
                SetValue(BrushColorProperty, value);
            }
        }

        public static readonly DependencyProperty CurrentTextProperty = DependencyProperty.Register(
            "CurrentText",
            typeof(string),
            typeof(RadialProgressBig), new PropertyMetadata(""));

        public string CurrentText
        {
            get { return (string)GetValue(CurrentTextProperty); }
            set { SetValue(CurrentTextProperty, value); }
        }
        #endregion

        #region public methods

        public enum ProgressStyle
        {
            Normal,
            Marquee
        }
        
        /// <summary>
        /// Value is set first because its update collapses ResultOk and writes the number; the
        /// lines after it then show the tick and clear that number.
        /// </summary>
        public void SetStateOK()
        {
            Value = 100;
            CurrentText = "";
            ResultOk.Visibility = Visibility.Visible;
            ProgressTextBlock.Text = "";
            ProgressPercentBlock.Text = "";
            StateAlreadySet = true;
            StopMarqueeAnimation();
        }

        public void SetStateWARN()
        {
            Value = 100;
            ResultOk.Visibility = Visibility.Collapsed;
            CurrentText = "";
            ProgressTextBlock.Text = "!";
            ProgressPercentBlock.Text = "";
            StateAlreadySet = true;
            StopMarqueeAnimation();
        }

        public void SetStateUnknown()
        {
            Value = 100;
            ResultOk.Visibility = Visibility.Collapsed;
            CurrentText = "";
            ProgressTextBlock.Text = "?";
            ProgressPercentBlock.Text = "";
            StateAlreadySet = true;
            StopMarqueeAnimation();
        }

        /// <summary>
        /// Value 0 hides the progress text and starts no marquee, and the end point is placed at
        /// the top, leaving an empty ring.
        /// </summary>
        public void SetStateEmpty()
        {
            Value = 0;
            ResultOk.Visibility = Visibility.Collapsed;
            CurrentText = "";
            ProgressTextBlock.Text = " ";
            ProgressPercentBlock.Text = "";
            StateAlreadySet = true;
            StopMarqueeAnimation();
        }

        /// <summary>
        /// Read only on the first Loaded event, so it must be set before the control is loaded.
        /// </summary>
        public bool HideMainText { get; set; }

        #endregion

        #region private methods

        private void RadialProgressBig_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.AlreadyLoaded)
            {
                AlreadyLoaded = true;
                // The tick image is loaded from the resources directory on first load only.
                ResultOk.Source = new BitmapImage(new Uri(Path.Combine(Helpers.Globals.AbsoluteResourcesDirectory, "result_ok.png")));
                if (HideMainText)
                {
                    MainText.Visibility = Visibility.Collapsed;
                    TextBlkCurrent.VerticalAlignment = VerticalAlignment.Top;
                    TextBlkCurrent.Margin = new Thickness(25, 0, 25, 0);
                }
                BuildLayout();
                // A control that was given no state before loading starts in the "?" state.
                if (!StateAlreadySet)
                {
                    SetStateUnknown();
                }
            }
        }

        private void BuildLayout()
        {
            // Before the first layout pass the actual size is 0; skipping then leaves the radii
            // unchanged and the rings hidden.
            if (this.MainGrid.ActualHeight > 0 && this.MainGrid.ActualWidth > 0)
            {
                double outerRingThickness = outerRing.StrokeThickness;

                _radiusY = this.MainGrid.ActualHeight / 2;
                _radiusX = this.MainGrid.ActualWidth / 2;

                this.RotationTransform.CenterY = this._radiusY;
                this.RotationTransform.CenterX = this._radiusX;

                this.ProgressBarGradientBrush.MappingMode = BrushMappingMode.Absolute;
                this.ProgressBarGradientBrush.Center = new System.Windows.Point(this._radiusX, this._radiusY);
                this.ProgressBarGradientBrush.GradientOrigin = new System.Windows.Point(this._radiusX, this._radiusY);
                this.ProgressBarGradientBrush.RadiusX = this._radiusX - outerRingThickness;
                this.ProgressBarGradientBrush.RadiusY = this._radiusY - outerRingThickness;

                var start = new System.Windows.Point(this._radiusX, outerRingThickness);
                this.arc.Size = new System.Windows.Size(this._radiusX - outerRingThickness, this._radiusY - outerRingThickness);
                this.arc.Point = start;
                this.figure.StartPoint = start;
                this.start.Point = new System.Windows.Point(this._radiusX, this._radiusY);

                // X of 0 means the end point has never been placed, so it starts at the top of the
                // ring, the 0% position.
                if (this.end.Point.X == 0)
                {
                    this.end.Point = new System.Windows.Point(this._radiusX, outerRingThickness);
                }

                // Puts a hard step from transparent to colour at the rim so only a band of
                // ProgressBarWidth is filled; with _radiusY 100 and width 8 the offsets are 0.92
                // and 0.921.
                this.gsEndTransparent.Offset = 1 - (this.ProgressBarWidth / this._radiusY);
                this.gsStartColor.Offset = this.gsEndTransparent.Offset + 0.001;

                this.outerPath180.StartPoint = new System.Windows.Point(this._radiusX, outerRingThickness);
                this.outerArc180.Point = new System.Windows.Point(this._radiusX, this.MainGrid.ActualHeight - outerRingThickness);
                this.outerArc180.Size = new System.Windows.Size(this._radiusX - (this.outerRing.StrokeThickness * 2), this._radiusY - (outerRingThickness * 2));
                this.outerRing.Visibility = Visibility.Visible;

                this.innerPath180.StartPoint = new System.Windows.Point(this._radiusX, this.ProgressBarWidth);
                this.innerArc180.Point = new System.Windows.Point(this._radiusX, this.MainGrid.ActualHeight - this.ProgressBarWidth);
                this.innerArc180.Size = new System.Windows.Size(this._radiusX - (this.ProgressBarWidth * 2), this._radiusY - (this.ProgressBarWidth * 2));
                this.innerRing.Visibility = Visibility.Visible;

                UpdateProgressBar();
            }
        }

        private void SetProgressInternal(double value, string text)
        {
            this.Value = value;
            this.CurrentText = text;
        }

        public void SetProgressDispatched(double value, string text, bool blocking = false)
        {
            // The arguments are boxed in the order of Delegate_SetProgress.
            object[] arr = { value, text };
            // BeginInvoke queues the update and returns at once; Invoke blocks the caller until
            // the UI thread has applied it.
            if (!blocking)
            { this.Dispatcher.BeginInvoke(new Delegate_SetProgress(SetProgressInternal), arr); }
            else
            { this.Dispatcher.Invoke(new Delegate_SetProgress(SetProgressInternal), arr); }
        }

        /// <summary>
        /// Fits the DownloadProgressChanged event of WebClient, whose ProgressPercentage is an
        /// integer from 0 to 100.
        /// </summary>
        public void ProgressChangedListener(object sender, DownloadProgressChangedEventArgs e)
        {
            SetProgressDispatched(e.ProgressPercentage, "");
        }

        private void UpdateProgressBar()
        {
            if (this.Value == 0)
            {
                this.ProgressText.Visibility = Visibility.Hidden;
            }
            else
            {
                this.ResultOk.Visibility = Visibility.Collapsed;
                this.ProgressText.Visibility = Visibility.Visible;
                // Rounded to a whole number, so 42.6 shows as "43".
                this.ProgressTextBlock.Text = string.Format("{0:0}", this.Value);
            }

            // Values strictly between 0 and 100 run the marquee and 100 stops it; 0 leaves the
            // storyboard as it is.
            if (this.Value > 0 && this.Value < 100)
            {
                StartMarqueeAnimation();
            }
            else if (this.Value == 100)
            {
                StopMarqueeAnimation();
            }

            SetEndPointPos(this.Value);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.BuildLayout();

            // Fonts scale with the radius within fixed bounds: with _radiusY 100 the sizes are 40,
            // 12 (0.08 × 100 = 8 is raised to the minimum) and 20.
            ProgressTextBlock.FontSize = Math.Max(26, Math.Min(70, _radiusY * 0.4));
            TextBlkCurrent.FontSize = Math.Min(16, Math.Max(12, (_radiusY * 0.08)));
            MainText1.FontSize = Math.Min(40, _radiusY * 0.2);
            MainText2.FontSize = MainText1.FontSize;

            if (this.Parent != null)
            {
                try
                {
                    // A parent that is not a Grid makes this cast throw; the empty catch then
                    // leaves every visibility unchanged.
                    Grid parent = (Grid)this.Parent;
                    if (parent != null)
                    {
                        double height = parent.ActualHeight;
                        int row = Grid.GetRow(this);
                        // A row index out of range falls back to the whole parent height.
                        if (row >= 0 && row < parent.RowDefinitions.Count)
                            height = parent.RowDefinitions[row].ActualHeight;

                        // When the control is taller than its row or parent, the rings, bar and
                        // ellipse are collapsed and only the text remains, drawn with another
                        // brush.
                        if (height < e.NewSize.Height)
                        {
                            this.ProgressText.Foreground = Brushs.BlueDark;
                            this.PathProgressBar.Visibility = Visibility.Collapsed;
                            this.outerRing.Visibility = Visibility.Collapsed;
                            this.innerRing.Visibility = Visibility.Collapsed;
                            this.MainEllipse.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.ProgressText.Foreground = this.TextBrush;
                            this.PathProgressBar.Visibility = Visibility.Visible;
                            this.outerRing.Visibility = Visibility.Visible;
                            this.innerRing.Visibility = Visibility.Visible;
                            this.MainEllipse.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch { }
            }
        }

        private void StartMarqueeAnimation()
        {
            if (!this._marqueeAnimationRunning)
            {
                // At X == _radiusX the end sits at the top (0% or 100%), and at 0 it is unplaced;
                // both move to 1% so the marquee has a visible slice.
                if ((this.end.Point.X == this._radiusX) || (this.end.Point.X == 0))
                {
                    SetEndPointPos(1);
                }

                ((Storyboard)FindResource("PathStoryBoard")).Begin(this, true);
                this._marqueeAnimationRunning = true;
            }
        }

        private void StopMarqueeAnimation()
        {
            if (this._marqueeAnimationRunning)
            {
                ((Storyboard)FindResource("PathStoryBoard")).Stop(this);
                this._marqueeAnimationRunning = false;
            }
        }

        private void SetEndPointPos(double ProcentValue)
        {
            // While the marquee runs, values below 1 are raised to 1 so the arc never collapses to
            // nothing.
            if (this._marqueeAnimationRunning && ProcentValue < 1)
            {
                ProcentValue = 1;
            }

            // Subtracting 90 degrees puts 0% at the top, and the angle grows clockwise in screen
            // coordinates.
            double angle = ((ProcentValue / 100 * 360) - 90);
            double outerRingThickness = this.outerRing.StrokeThickness;

            // Converts degrees to radians; 25% gives an angle of 0 and theta 0, so the point is at
            // the right edge (2·_radiusX − thickness, _radiusY).
            double theta = ((angle / 360) * 2) * Math.PI;
            // Past 50% the arc covers more than half the circle, so the large-arc flag must flip,
            // otherwise the short way round is drawn.
            if (ProcentValue < 50)
            {
                this.arc.IsLargeArc = false;
            }
            else
            {
                this.arc.IsLargeArc = true;
            }

            double x = (this._radiusX - (outerRingThickness)) * Math.Cos(theta) + this._radiusX;
            double y = (this._radiusY - (outerRingThickness)) * Math.Sin(theta) + this._radiusY;
            this.end.Point = new System.Windows.Point(x, y);

            // At 100% the computed point equals the arc start, and an arc that ends where it
            // starts draws nothing; shifting it 0.1 left draws almost a full circle.
            if (ProcentValue == 100)
            {
                this.end.Point = new System.Windows.Point(this._radiusX - 0.1, outerRingThickness);
            }
        }

        private void RootControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible also turns false when an ancestor is hidden, so the storyboard pauses with
            // any hidden container.
            if (AlreadyLoaded && !this.IsVisible) // also hidden with a parent
            {
                StopMarqueeAnimation();
            }
            else if (AlreadyLoaded && Value > 0 && Value < 100)
            {
                StartMarqueeAnimation(); // shown again while in progress
            }
        }
        #endregion
    }
}
