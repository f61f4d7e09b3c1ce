using System;
using System.Windows.Threading;

namespace ValteNor
{
    /// <summary>
    /// The timer.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// The internal timer.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// The user action to execute.
        /// </summary>
        private EventHandler _action;

        /// <summary>
        /// Time when User started this timer.
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;


        /// <summary>
        /// Initializes a new instance of the <see cref="Timer"/> class.
        /// </summary>
        public Timer()
        {
            _timer = new DispatcherTimer();
            // Ticks come once a second on the dispatcher thread that created the timer, which is
            // what the talk time display relies on.
            _timer.Interval = TimeSpan.FromSeconds(1);
        }


        /// <summary>
        /// Start to run the timer.
        /// </summary>
        /// <param name="action">The user action to execute.</param>
        public void Start(EventHandler action)
        {
            // Start may not be called twice without Stop; the check guards against stacking a
            // second Tick handler.
            if (_action != null)
                throw new InvalidOperationException("The Timer has been started already.");

            _action = action;
            _timer.Tick += _action;
            _timer.Start();

            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Stop()
        {
            // Stop is safe to call when not started, which lets the status handler call it on
            // every fall-through.
            if (_action != null)
            {
                _timer.Stop();
                _timer.Tick -= _action;
                _action = null;

                _startTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>The elapsed time.</value>
        public TimeSpan ElapsedTime
        {
            get
            {
                // MinValue marks a stopped timer; ToString turns it into an empty string.
                if (_startTime == DateTime.MinValue)
                    return TimeSpan.MinValue;

                return DateTime.Now - _startTime;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            var span = ElapsedTime;
            if (span == TimeSpan.MinValue)
                return string.Empty;

            // Hours wrap past a day; 25 hours and 3 seconds shows as "01:00:03".
            return string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
        }

    }
}
