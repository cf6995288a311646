// Stand-in for the fingerprint sensor itself: a simulated device, not a driver. It computes 192 x 192 frames from
// its current settings: a finger that the caller puts on (FingerContrast) gives a ridge pattern, no finger an even
// background; each DAC offset step raises every pixel by a few grey levels, a higher pixel gain widens the spread
// about the middle, seeded noise keeps runs repeatable, and values clip at 0 and 255.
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
        private const double MiddleGreyLevel = 128;
        private const double GreyLevelsPerDacStep = 3;
        private const double RidgePeriod = 8;

        private readonly Random _random = new Random(1);
        private PixelControl _pixelControl;

        public SimulatedSensorApi()
        {
            HardwareReset();
        }

        /// <summary>Grey levels from valley to ridge of the finger on the sensor at pixel gain 0; 0 means no finger.</summary>
        public int FingerContrast { get; set; }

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
            var pixels = new byte[FrameSize * FrameSize];
            for (var y = 0; y < FrameSize; y++)
            {
                for (var x = 0; x < FrameSize; x++)
                {
                    var ridges = FingerContrast / 2.0 * Math.Sin(2 * Math.PI * (x + y / 2.0) / RidgePeriod);
                    var value = middle + spread * ridges + _random.NextDouble() - 0.5;
                    pixels[y * FrameSize + x] = (byte)Math.Clamp(Math.Round(value), 0, 255);
                }
            }
            return new FpcBitmap(FrameSize, FrameSize, pixels);
        }

        public void HardwareReset()
        {
            _pixelControl = new PixelControl { DacOffset = StartDacOffset };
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
        }

        public void CalibrateClock()
        {
        }
    }
}
