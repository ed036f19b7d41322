/*
 * Wraps a System.Threading.Timer so that Start applies the current Interval as both the first
 * delay and the period. Stop parks the timer without disposing it, so it can be started again.
 */
using System;
using System.Threading;

namespace IXDELIA.PriraDex.Data.Usb
{
    /// <summary>
    /// Raises Tick every Interval milliseconds from Start until Stop, on a thread-pool thread.
    /// </summary>
    public class MillisecondTimer : IDisposable
    {
        private readonly Timer _timer;

        public MillisecondTimer()
        {
            _timer = new Timer(OnTimer);
        }

        public int Interval { get; set; } = 1;

        public event EventHandler Tick;

        public void Start()
        {
            _timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void OnTimer(object state)
        {
            // Handlers run on pool threads and may overlap if one outlasts the interval.
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
