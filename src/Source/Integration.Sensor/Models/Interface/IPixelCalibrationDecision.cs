/*
 * Declares a contract that records a performance indicator against a calibration profile through
 * Add, and returns a single profile from GetBestProfile.
 */
using Integration.Sensor.Data;
using SensorApiNet.Enums;

namespace Integration.Sensor.Models.Interface
{
    public interface IPixelCalibrationDecision
    {
        void Add(FpcPixelCalibrationProfile profile, PerformanceIndicator performanceIndicator);
        FpcPixelCalibrationProfile GetBestProfile();
    }
}
