/*
 * Thrown when a single DAC offset step would go past 0x00 or 0x7F.
 */
using System;

namespace Integration.Sensor.Helpers
{
    public class DacOffsetException : Exception
    {
        public DacOffsetException(string message) : base(message)
        {
        }
    }
}
