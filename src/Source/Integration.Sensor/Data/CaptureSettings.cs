/*
 * Four byte sensor settings, read once by AutomaticExposureControl's constructor as its starting
 * configuration.
 */
namespace Integration.Sensor.Data
{
    public class CaptureSettings
    {
        public byte AdcShift { get; set; }
        public byte AdcGain { get; set; }
        public byte PixelGain { get; set; }
        public byte DacOffset { get; set; }
    }
}
