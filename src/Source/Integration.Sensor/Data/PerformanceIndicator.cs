/*
 * Read-only image-quality metrics produced by PerformanceCalculations. ImagePerformanceSum is a
 * weighted sum of the squares of the other four values, and PixelCalibrationDecision ranks
 * profiles by that sum alone, with the lowest being best.
 */
namespace Integration.Sensor.Data
{
    public class PerformanceIndicator
    {
        public double Slope { get; }
        public double Mismatch { get; }
        public double BottomPixelToPixelNoise { get; }
        public double TopPixelToPixelNoise { get; }
        public double ImagePerformanceSum { get; }

        public PerformanceIndicator(double slope, double mismatch, double bottomPixelToPixelNoise, double topPixelToPixelNoise, double imagePerformanceSum)
        {
            Slope = slope;
            Mismatch = mismatch;
            BottomPixelToPixelNoise = bottomPixelToPixelNoise;
            TopPixelToPixelNoise = topPixelToPixelNoise;
            ImagePerformanceSum = imagePerformanceSum;
        }
    }
}
