/*
 * Chooses and applies a pixel calibration profile. GetProfile captures one image per profile,
 * scores each with IPerformanceCalculations and passes the scores to IPixelCalibrationDecision,
 * which makes the pick. RunPixelCalibration then restarts the sensor, applies that profile and
 * calibrates the clock.
 */
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using Integration.Sensor.Models.Interface;

namespace Integration.Sensor.Models
{
    public class PixelCalibration : IPixelCalibration
    {
        private readonly ISensorApi _sensor;
        private readonly IPerformanceCalculations _performanceCalculations;
        private readonly ICaptureProfileImages _captureProfileImages;
        private readonly IPixelCalibrationDecision _decision;

        public PixelCalibration(ISensorApi sensor, IPerformanceCalculations performanceCalculations, ICaptureProfileImages captureProfileImages, IPixelCalibrationDecision  decision)
        {
            _sensor = sensor;
            _performanceCalculations = performanceCalculations;
            _captureProfileImages = captureProfileImages;
            _decision = decision;
        }

        public void RunPixelCalibration()
        {
            // Scoring happens before the restart; the clock is calibrated again after the chosen
            // profile is applied.
            var profile = GetProfile();
            _sensor.RestartSensor();
            _sensor.ApplyPixelCalibrationProfile(profile);
            _sensor.CalibrateClock();
        }

        private FpcPixelCalibrationProfile GetProfile()
        {
            var images = _captureProfileImages.CaptureCalibrationImages(_sensor);

            // Every image goes to the same decision object. The PixelCalibrationDecision
            // implementation keeps earlier entries, so reusing it across runs adds to them.
            foreach (var image in images)
            {
                var performance = _performanceCalculations.CalculatePerformanceIndicator(image.Value);
                _decision.Add(image.Key, performance);
            }

            return _decision.GetBestProfile();
        }
    }
}
