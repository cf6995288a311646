/*
 * Declares a parameterless entry point that runs pixel calibration and returns nothing.
 */
namespace Integration.Sensor.Models.Interface
{
    public interface IPixelCalibration
    {
        void RunPixelCalibration();
    }
}
