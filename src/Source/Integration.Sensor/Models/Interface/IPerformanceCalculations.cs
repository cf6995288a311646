/*
 * Declares a contract that reduces one captured test bitmap to a single performance indicator.
 */
using FpcCCore.Imaging.Interface;
using Integration.Sensor.Data;
using ProdTestLibNet;

namespace Integration.Sensor.Models.Interface
{
    public interface IPerformanceCalculations
    {
        PerformanceIndicator CalculatePerformanceIndicator(IFpcBitmap testCapImage);
    }
}
