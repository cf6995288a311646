/*
 * Captures one frame per pixel calibration profile for later scoring. After a hardware reset it
 * sets the calibration vectors, pixel gain 0x02 and clock calibration. It then applies each of
 * five fixed profiles in turn and stores the resulting frame keyed by profile.
 */
using System.Collections.Generic;
using FpcCCore.Imaging.Interface;
using Integration.Sensor.Models.Interface;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using SensorApiNet.MetaData;

namespace Integration.Sensor.Models
{
    public class CaptureProfileImages : ICaptureProfileImages
    {
        private readonly List<FpcPixelCalibrationProfile> _calibrationProfiles = new List<FpcPixelCalibrationProfile>();
        private readonly byte PixelGainCalculation = 0x02;
        public CaptureProfileImages()
        {
            _calibrationProfiles.Add(FpcPixelCalibrationProfile.PlainBackground);
            _calibrationProfiles.Add(FpcPixelCalibrationProfile.Profile2);
            _calibrationProfiles.Add(FpcPixelCalibrationProfile.Profile3);
            _calibrationProfiles.Add(FpcPixelCalibrationProfile.Profile4);
            _calibrationProfiles.Add(FpcPixelCalibrationProfile.Profile5);
        }

        public Dictionary<FpcPixelCalibrationProfile, IFpcBitmap> CaptureCalibrationImages(ISensorApi sensor)
        {
            var result = new Dictionary<FpcPixelCalibrationProfile, IFpcBitmap>();

            // Set-up runs once before the loop, so every profile image is taken after the same
            // reset, pixel gain and clock calibration.
            sensor.HardwareReset();
            sensor.SetPixelCalibrationVectors();
            sensor.SetPxlGain(PixelGainCalculation);
            sensor.CalibrateClock();

            foreach (var pixelProfile in _calibrationProfiles)
            {
                sensor.ApplyPixelCalibrationProfile(pixelProfile);
                var image = sensor.CaptureSingleFrame(ImageMetaDataOption.None);
                // Add throws on a repeated key; the five profiles in the list are distinct.
                result.Add(pixelProfile, image);
            }

            return result;
        }
    }
}
