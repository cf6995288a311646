/*
 * Immutable outcome of exposure calibration: the ADC shift and gain it applied, widened to int,
 * plus the final PixelControl holding pixel gain and DAC offset.
 */
using SensorApiNet.Structs;

namespace Integration.Sensor.Data
{
    public struct ExposureResult
    {
        public ExposureResult(int adcShift, int adcGain, PixelControl pixelControl)
        {
            AdcShift = adcShift;
            AdcGain = adcGain;
            PixelControl = pixelControl;
        }

        public int AdcShift { get; }
        public int AdcGain { get; }
        public PixelControl PixelControl { get; }
    }
}
