// Stand-in for ProdTestLibNet, the production test library: its pixel calibration test scores a frame by the
// population standard deviation of its pixels, so an even frame scores low.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FpcCCore;
using MathNet.Numerics.Statistics;
using ProdTestLibNet.Interface;
using ProdTestLibNet.Struct;

namespace ProdTestLibNet.Struct
{
    public struct fpc_pixel_calibration_config_t
    {
        public int width;
        public int height;
    }

    public struct fpc_pixel_calibration_result_t
    {
        public double performance_indicator;
    }
}

namespace ProdTestLibNet.Interface
{
    public interface IProductionTestLibrary
    {
        void InitPixelCalibrationTest(ref fpc_pixel_calibration_config_t config, fpc_product_type_t productType);
        void PixelCalibrationTest(IntPtr buffer, ref fpc_pixel_calibration_config_t config, ref fpc_pixel_calibration_result_t result);
    }
}

namespace ProdTestLibNet
{
    public class ProductionTestLibrary : IProductionTestLibrary
    {
        public void InitPixelCalibrationTest(ref fpc_pixel_calibration_config_t config, fpc_product_type_t productType)
        {
            if (productType != fpc_product_type_t.FPC_PRODUCT_TYPE_192X192)
            {
                throw new ArgumentException($"Unknown product type {productType}");
            }
            config.width = 192;
            config.height = 192;
        }

        public void PixelCalibrationTest(IntPtr buffer, ref fpc_pixel_calibration_config_t config, ref fpc_pixel_calibration_result_t result)
        {
            var pixels = new byte[config.width * config.height];
            Marshal.Copy(buffer, pixels, 0, pixels.Length);
            result.performance_indicator = pixels.Select(p => (double)p).PopulationStandardDeviation();
        }
    }
}
