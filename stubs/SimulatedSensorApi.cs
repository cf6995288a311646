// Stand-in for the fingerprint sensor itself: a simulated device, not a driver. It computes 192 x 192 frames from
// its current settings: a finger that the caller puts on (FingerContrast) gives a ridge pattern, no finger an even
// background; each DAC offset step raises every pixel by a few grey levels, a higher pixel gain widens the spread
// about the middle, seeded noise keeps runs repeatable, and values clip at 0 and 255. Each calibration profile leaves
// a gradient across the rows: none for the profile that the constructor names as this sensor's match, steeper the
// further a profile is from it.
using System;
using FpcCCore;
using FpcCCore.Imaging;
using FpcCCore.Imaging.Interface;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using SensorApiNet.MetaData;
using SensorApiNet.Structs;

namespace SensorApiNet
{
    public class SimulatedSensorApi : ISensorApi
    {
        private const int FrameSize = 192;
        private const byte StartDacOffset = 40;
        private const double MiddleGreyLevel = 127.5;
        private const double GreyLevelsPerDacStep = 3;
        private const double RidgePeriod = 8;
        private const double GradientPerProfileStep = 0.75;

        private readonly FpcPixelCalibrationProfile _matchingProfile;
        private readonly Random _random = new Random(1);
        private PixelControl _pixelControl;

        public SimulatedSensorApi(FpcPixelCalibrationProfile matchingProfile)
        {
            _matchingProfile = matchingProfile;
            HardwareReset();
        }

        /// <summary>Grey levels from valley to ridge of the finger on the sensor at pixel gain 0; 0 means no finger.</summary>
        public int FingerContrast { get; set; }

        public FpcPixelCalibrationProfile AppliedProfile { get; private set; }

        public fpc_product_type_t SensorType
        {
            get { return fpc_product_type_t.FPC_PRODUCT_TYPE_192X192; }
        }

        public void SetCaptureMode(FpcSamplingMode samplingMode)
        {
        }

        public void SetPixelControl(PixelControl pixelControl)
        {
            _pixelControl = pixelControl;
        }

        public void SetAdcShiftGain(byte adcShift, byte adcGain)
        {
        }

        public IFpcBitmap CaptureSingleFrame()
        {
            return CaptureSingleFrame(ImageMetaDataOption.None);
        }

        public IFpcBitmap CaptureSingleFrame(ImageMetaDataOption metaDataOption)
        {
            var middle = MiddleGreyLevel + GreyLevelsPerDacStep * (_pixelControl.DacOffset - StartDacOffset);
            var spread = 1 + _pixelControl.PixelGain / 2.0;
            var gradient = GradientPerProfileStep * Math.Abs(AppliedProfile - _matchingProfile);
            var pixels = new byte[FrameSize * FrameSize];
            for (var y = 0; y < FrameSize; y++)
            {
                for (var x = 0; x < FrameSize; x++)
                {
                    var ridges = FingerContrast / 2.0 * Math.Sin(2 * Math.PI * (x + y / 2.0) / RidgePeriod);
                    var unevenness = gradient * (y / (FrameSize - 1.0) - 0.5);
                    var value = middle + spread * (ridges + unevenness) + 2 * _random.NextDouble() - 1;
                    pixels[y * FrameSize + x] = (byte)Math.Clamp(Math.Round(value), 0, 255);
                }
            }
            return new FpcBitmap(FrameSize, FrameSize, pixels);
        }

        public void HardwareReset()
        {
            _pixelControl = new PixelControl { DacOffset = StartDacOffset };
            AppliedProfile = FpcPixelCalibrationProfile.PlainBackground;
        }

        public void RestartSensor()
        {
            HardwareReset();
        }

        public void SetPixelCalibrationVectors()
        {
        }

        public void SetPxlGain(byte pixelGain)
        {
            _pixelControl.PixelGain = pixelGain;
        }

        public void ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile profile)
        {
            AppliedProfile = profile;
        }

        public void CalibrateClock()
        {
        }
    }
}
