/*
 * Declares a contract that picks the best-performing pixel calibration profile for a given product
 * type, working through the supplied sensor API.
 */
using FpcCCore;
using SensorApiNet.Enums;
using SensorApiNet.Interface;

namespace Integration.Sensor.Models.Interface
{
    public interface IProdTestLibPixelCalibration
    {
        FpcPixelCalibrationProfile GetBestPerformingCalibrationProfile(fpc_product_type_t productType, ISensorApi sensorApi);
    }
}
