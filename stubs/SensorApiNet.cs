// Stand-in for SensorApiNet, the sensor API: its enums, the pixel control settings and the sensor interface.
// SimulatedSensorApi.cs holds the simulated sensor that implements it.
using FpcCCore;
using FpcCCore.Imaging.Interface;
using SensorApiNet.Enums;
using SensorApiNet.MetaData;
using SensorApiNet.Structs;

namespace SensorApiNet.Enums
{
    public enum FpcPixelCalibrationProfile
    {
        PlainBackground,
        Profile2,
        Profile3,
        Profile4,
        Profile5
    }

    public enum FpcSamplingMode
    {
        Normal
    }
}

namespace SensorApiNet.MetaData
{
    public enum ImageMetaDataOption
    {
        None
    }
}

namespace SensorApiNet.Structs
{
    public struct PixelControl
    {
        public byte DacOffset { get; set; }
        public byte PixelGain { get; set; }
        public bool EnableDacOffset { get; set; }
        public bool EnableDacOffsetRangeCompression { get; set; }
    }
}

namespace SensorApiNet.Interface
{
    public interface ISensorApi
    {
        fpc_product_type_t SensorType { get; }
        void SetCaptureMode(FpcSamplingMode samplingMode);
        void SetPixelControl(PixelControl pixelControl);
        void SetAdcShiftGain(byte adcShift, byte adcGain);
        IFpcBitmap CaptureSingleFrame();
        IFpcBitmap CaptureSingleFrame(ImageMetaDataOption metaDataOption);
        void HardwareReset();
        void RestartSensor();
        void SetPixelCalibrationVectors();
        void SetPxlGain(byte pixelGain);
        void ApplyPixelCalibrationProfile(FpcPixelCalibrationProfile profile);
        void CalibrateClock();
    }
}
