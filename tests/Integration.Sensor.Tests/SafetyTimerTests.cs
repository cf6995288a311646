/*
 * Checks that a safety timer created with 0 throws SafetyTimerExpiredException after sleeping at
 * least a millisecond.
 */
using System.Threading;
using Integration.Sensor.Helpers;
using Xunit;

namespace Integration.Sensor.Tests
{
    public class SafetyTimerTests
    {
        [Fact]
        public void ThrowsOnceExpired()
        {
            var safetyTimer = new SafetyTimer(0);
            Thread.Sleep(1);

            Assert.Throws<SafetyTimerExpiredException>(() => safetyTimer.ThrowExceptionIfExpired("Timeout"));
        }
    }
}
