/*
 * Wall-clock guard for retry loops. The stopwatch starts when the object is constructed, and the
 * loop calls ThrowExceptionIfExpired on each pass. That call counts the pass and throws
 * SafetyTimerExpiredException once elapsed time strictly exceeds the timeout.
 */
using System;
using System.Diagnostics;

namespace Integration.Sensor.Helpers
{
    public class SafetyTimer
    {
        private readonly TimeSpan _safeteyExitTimer;
        private readonly Stopwatch _stopwatch;

        private int _nbrOfIterations;
        
        public SafetyTimer(int timeoutInSeconds)
        {
            _safeteyExitTimer = TimeSpan.FromSeconds(timeoutInSeconds);
            _stopwatch = Stopwatch.StartNew();
            _nbrOfIterations = 0;
        }

        public bool HasExpired
        {
            get { return _stopwatch.Elapsed > _safeteyExitTimer; }
        }

        public int TimeoutInSeconds
        {
            get { return ((int)_safeteyExitTimer.TotalSeconds); }
        }

        public int NumberOfIterations
        {
            get { return _nbrOfIterations; }
        }

        /// <summary>
        /// The count rises before the check, so a caller that builds its message before the call
        /// reports the number of earlier passes.
        /// </summary>
        public void ThrowExceptionIfExpired(string message = "")
        {
            _nbrOfIterations++;
            if (HasExpired)
            {
                throw new SafetyTimerExpiredException(message);
            }
        }
    }
}
