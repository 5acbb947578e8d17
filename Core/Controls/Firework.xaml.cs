/*
 * Shows a fireworks animation on the Playfield panel for a set time, then calls back whoever
 * started it. StartFire reads the ShowFireWorks setting and starts a 50 ms DispatcherTimer. Each
 * tick launches ten FireWorkStar controls from one random x at the bottom edge. Fire gives each
 * star its own storyboard, and the star removes itself from Playfield when that storyboard ends.
 * Once the shared stopwatch passes the time limit, the timer stops and the OnStop callback set
 * with SetOnStop runs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for Firework.xaml
    /// </summary>
    public partial class Firework : UserControl
    {
        // Creates a custom delegate
        public delegate void OnStop();

        private OnStop _onStop;
        private uint timeLengthInMS = 4000;
        private Stopwatch stopwatch = new Stopwatch();
        // seed the Random class with the current time (otherwise it returns the same value all the time)
        Random random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// StartFire overwrites this with 4000 or 100, so a value set here is replaced when the
        /// fire starts.
        /// </summary>
        public uint TimeLengthInMS { get => timeLengthInMS; set => timeLengthInMS = value; }

        public Firework()
        {
            InitializeComponent();
        }

        public void SetOnStop(OnStop onStop)
        {
            _onStop = onStop;
        }

        public void StartFire()
        {
            string showFireWorksSetting = AppSettings.GetSetting("ShowFireWorks", "1");
            if (showFireWorksSetting=="1")
            {
                Visibility = Visibility.Visible;
                // When the show is hidden the timer still runs for 100 ms, so the OnStop callback
                // is still called soon after.
                timeLengthInMS = 4000;
            }
            else
            {
                Visibility = Visibility.Hidden;
                timeLengthInMS = 100;
            }
            stopwatch.Reset();

            DispatcherTimer timer = new DispatcherTimer() { 
                Interval = TimeSpan.FromMilliseconds(50) 
            };
            timer.Tick += Timer_Tick;
            timer.Start();
            stopwatch.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            double x = random.Next(0, (int)Playfield.ActualWidth);
            // At 4000 ms this gives about 80 ticks of ten stars, around 800 stars in all.
            for (uint i = 0; i < 10; i++)
            {
                Fire(x);
            }
            // The check runs after the stars are fired, so the last tick still launches its ten
            // stars.
            if (stopwatch.ElapsedMilliseconds > timeLengthInMS)
            {
                (sender as DispatcherTimer).Stop();
                if (_onStop!=null)
                {
                    _onStop();
                }
            }
        }

        private void Fire(double xStart)
        {
            double yStart = Playfield.ActualHeight;

            double xEnd = random.Next(0, (int)Playfield.ActualWidth);
            // A y of 0 is the top of the panel, so every star peaks somewhere in the upper half.
            double endY = random.Next(0, (int)(Playfield.ActualHeight/2));

            var translation = new TranslateTransform()
            {
                X = xStart,
                Y = yStart
            };

            var transGroup = new TransformGroup();
            transGroup.Children.Add(translation);

            var fireStar = new FireWorkStar()
            {
                RenderTransform = transGroup,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };

            Playfield.Children.Add(fireStar);

            Duration durationX = new Duration(TimeSpan.FromSeconds(2));
            Duration durationY = new Duration(TimeSpan.FromSeconds(1));
            // X runs for 2 s, and Y runs 1 s up then 1 s back down through AutoReverse, so both
            // finish at 2 s and the storyboard's Completed fires then.
            Duration durationO = new Duration(TimeSpan.FromSeconds(1.5));

            DoubleAnimation animX = new DoubleAnimation()
            {
                From = xStart,
                To = xEnd,
                Duration = durationX,
            };
            Storyboard.SetTarget(animX, fireStar);
            Storyboard.SetTargetProperty(animX, new PropertyPath("RenderTransform.Children[0].X"));

            DoubleAnimation animY = new DoubleAnimation()
            {
                From = yStart,
                To = endY,
                Duration = durationY,
                AutoReverse = true,
                DecelerationRatio = 0.5,
            };
            Storyboard.SetTarget(animY, fireStar);
            Storyboard.SetTargetProperty(animY, new PropertyPath("RenderTransform.Children[0].Y"));

            DoubleAnimation animO = new DoubleAnimation()
            {
                From = 3,
                To = 0,
                Duration = durationO
            };
            Storyboard.SetTarget(animO, fireStar);
            Storyboard.SetTargetProperty(animO, new PropertyPath("Opacity"));

            Storyboard sb = new Storyboard();
            sb.Completed += (sender, e) => Playfield.Children.Remove(fireStar);
            sb.Children.Add(animX);
            sb.Children.Add(animY);
            sb.Children.Add(animO);

            sb.Begin();
        }
    }
}
