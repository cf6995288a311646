/*
 * Raised by SafetyTimer when a loop runs past its time limit.
 */
using System;

namespace Integration.Sensor.Helpers
{
    public class SafetyTimerExpiredException : Exception
    {
        public SafetyTimerExpiredException(string message) : base(message)
        {
        }
    }
}
