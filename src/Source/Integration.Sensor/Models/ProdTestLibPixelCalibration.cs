/*
 * Picks a pixel calibration profile with the production test library instead of
 * PerformanceCalculations. It initialises a calibration config for the product type and captures
 * the five profile images through CaptureProfileImages. It then runs the library's calibration
 * test on each image buffer and keeps the profile with the lowest reported performance indicator
 * below 6. Any exception on this path is logged and Profile4 is returned.
 */
using System;
using System.Collections.Generic;
using FpcCCore;
using FpcCCore.Imaging;
using FpcCCore.Imaging.Interface;
using Integration.Sensor.Models.Interface;
using Logger;
using ProdTestLibNet;
using ProdTestLibNet.Interface;
using ProdTestLibNet.Struct;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using SensorApiNet.MetaData;

namespace Integration.Sensor.Models
{

    public class ProdTestLibPixelCalibration : IProdTestLibPixelCalibration
    {
        private readonly IProductionTestLibrary _prodTestLibrary;

        private readonly ILog _log;

        public ProdTestLibPixelCalibration(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            _prodTestLibrary = new ProductionTestLibrary();
            _log = log;
        }

        /// <summary>
        /// Exceptions raised by set-up, capture or testing are logged and replaced with Profile4,
        /// so the caller gets a profile either way.
        /// </summary>
        public FpcPixelCalibrationProfile GetBestPerformingCalibrationProfile(fpc_product_type_t productType, ISensorApi sensorApi)
        {
            FpcPixelCalibrationProfile result;
            try
            {
                var pixelConfig = InitPixelBiasCalibration(productType);
                var calibrationImages = CaptureCalibrationImages(sensorApi);

                result = GetBestMatchingProfile(calibrationImages, pixelConfig);
            }
            catch (Exception e)
            {
                _log.Error("Failed to calibrate pixels", e, nameof(GetBestPerformingCalibrationProfile));
                result = FpcPixelCalibrationProfile.Profile4;
            }

            return result;
        }

        private Dictionary<FpcPixelCalibrationProfile, IFpcBitmap> CaptureCalibrationImages(ISensorApi sensorApi)
        {
            var captureProfileImages = new CaptureProfileImages();
            var result = captureProfileImages.CaptureCalibrationImages(sensorApi);
            return result;
        }

        private fpc_pixel_calibration_config_t InitPixelBiasCalibration(fpc_product_type_t productType)
        {
            var pixelConfig = new fpc_pixel_calibration_config_t();
            // The library fills the config through ref, and the same config is then passed by ref
            // to every test in GetBestMatchingProfile.
            _prodTestLibrary.InitPixelCalibrationTest(ref pixelConfig, productType);
            return pixelConfig;
        }

        /// <summary>
        /// A profile replaces the current pick only when its indicator is strictly below both 6 and
        /// the best so far. Example: 7.1, 5.4, 5.4 selects the profile that gave the first 5.4
        /// enumerated; if all are 6 or above, Profile4 stays.
        /// </summary>
        private FpcPixelCalibrationProfile GetBestMatchingProfile(Dictionary<FpcPixelCalibrationProfile, IFpcBitmap> calibrationImages, fpc_pixel_calibration_config_t pixelConfig)
        {
            var minimumPerformanceIndicator = 6.0;
            var matchingProfile = FpcPixelCalibrationProfile.Profile4;
            foreach (var pair in calibrationImages)
            {
                var result = new fpc_pixel_calibration_result_t();
                // The test reads the image buffer inside the using block, before the lock object
                // is disposed.
                using (var imageLock = new FpcImageLock(pair.Value))
                {
                    _prodTestLibrary.PixelCalibrationTest(imageLock.FpcImage.buffer, ref pixelConfig, ref result);
                }
                if(result.performance_indicator < minimumPerformanceIndicator)
                {
                    matchingProfile = pair.Key;
                    minimumPerformanceIndicator = result.performance_indicator;
                }
            }
            return matchingProfile;
        }
    }
}
