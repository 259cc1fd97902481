/*
 * Runs a caller's DoWork handler off the UI thread at a fixed period: a DispatcherTimer ticks on
 * the dispatcher's thread, and each tick starts the BackgroundWorker. StartTimer and StopTimer
 * switch the ticks on and off.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.Helpers
{
    public class TimerTaskHandler : IDisposable
    {
        #region Fields

        private readonly DispatcherTimer _dispatcherTimer;
        private readonly BackgroundWorker _worker;

        #endregion

        #region Constructors

        public TimerTaskHandler(DoWorkEventHandler eventHandler, int nTickMiliseconds)
        {
            // Free resource
            _dispatcherTimer = null;

            // Free resource
            _worker = null;

            // Backgroud worker for thread non-blocking
            _worker = new BackgroundWorker();
            _worker.DoWork += eventHandler;

            // Timer declaration
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += new EventHandler(OnTimerTick);
            // nTickMiliseconds is passed as the millisecond part, and values of 1000 or more roll
            // over into seconds.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, nTickMiliseconds);
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            _worker.Dispose();
        }

        public void StartTimer()
        {
            _dispatcherTimer?.Start();
        }

        public void StopTimer()
        {
            _dispatcherTimer?.Stop();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // A tick that arrives while the previous work is still running is dropped rather than
            // queued, so the work runs never overlap.
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        #endregion
    }
}
