using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using LorvoTia.Core.Controls;

namespace CPUMeters
{
    /// <summary>
    /// Small live gauge of the whole machine's CPU load, sampled once a second from GetSystemTimes.
    /// </summary>
    public class CPUMeter : UserControl
    {
        [DllImport("kernel32.dll")]
        private static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);

        private readonly RadialProgress _gauge = new RadialProgress { Width = 120, Height = 120, Margin = new System.Windows.Thickness(10) };
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Both are zero until the first Sample. Loaded therefore takes one sample and throws the
        /// value away.
        /// </summary>
        private long _lastIdle, _lastTotal;

        public CPUMeter()
        {
            Content = _gauge;
            _timer.Tick += (s, e) => _gauge.Value = Sample();
            Loaded += (s, e) => { Sample(); _timer.Start(); };
            Unloaded += (s, e) => _timer.Stop();
        }

        // load in percent since the last sample (kernel time includes idle time)
        private double Sample()
        {
            if (!GetSystemTimes(out long idle, out long kernel, out long user))
                return 0;
            long total = kernel + user;
            // The busy share is 1 minus the idle delta over the total delta. Example: idle +600,
            // kernel +800, user +200 gives 100 × (1 − 600/1000) = 40. A total delta of zero or
            // less gives 0.
            double load = total > _lastTotal ? 100.0 * (1 - (double)(idle - _lastIdle) / (total - _lastTotal)) : 0;
            _lastIdle = idle;
            _lastTotal = total;
            return load;
        }
    }
}
