/*
 * Checks the automatic exposure search against the simulated sensor. From several starting DAC
 * offsets and pixel gains, it must leave a cropped frame whose histogram is centred and of
 * suitable width. With a faint finger, it must stop at pixel gain 7. The width and centre are
 * checked by applying the returned pixel control and capturing a fresh frame.
 */
using Imaging.Analysis;
using Imaging.Models;
using Integration.Sensor.Data;
using Integration.Sensor.Models;
using SensorApiNet;
using SensorApiNet.Enums;
using Xunit;

namespace Integration.Sensor.Tests
{
    public class AutomaticExposureControlTests
    {
        private static readonly ImageCropParameters CropParameters = new ImageCropParameters { X = 48, Y = 48, Width = 96, Height = 96 };

        private static AutomaticExposureControl ExposureControl(SimulatedSensorApi sensor, byte startDacOffset, byte startPixelGain)
        {
            // ADC shift and gain stay at 0; the simulated sensor's SetAdcShiftGain has an empty
            // body, so they would not change the frames anyway.
            return new AutomaticExposureControl(sensor, new CaptureSettings { DacOffset = startDacOffset, PixelGain = startPixelGain }, CropParameters);
        }

        [Theory]
        [InlineData(10, 0)]
        [InlineData(10, 4)]
        [InlineData(40, 4)]
        public void DoCalibrationCentresTheCroppedHistogramAndBringsItsWidthIntoRange(byte startDacOffset, byte startPixelGain)
        {
            var sensor = new SimulatedSensorApi(FpcPixelCalibrationProfile.Profile5) { FingerContrast = 80 };
            var exposureControl = ExposureControl(sensor, startDacOffset, startPixelGain);
            var imagesCaptured = 0;
            exposureControl.ImageCaptured += image => imagesCaptured++;

            var exposureResult = exposureControl.DoCalibration();

            sensor.SetPixelControl(exposureResult.PixelControl);
            var histogram = new Histogram();
            histogram.CalculateHistogram(new ImageManipulation().CropImage(sensor.CaptureSingleFrame(), CropParameters).Pixels);
            var low = histogram.CalculatePercentile(1.5);
            var high = histogram.CalculatePercentile(98.5);
            // This is how far the midpoint of the 1.5th and 98.5th percentiles sits from the
            // middle, in integer division: low 20 and high 220 give (255 - 220 - 20) / 2 = 7.
            Assert.InRange((255 - high - low) / 2, -20, 20);
            Assert.InRange(high - low, 180, 230);
            Assert.True(imagesCaptured > 0);
        }

        [Fact]
        public void DoCalibrationEndsAtTheHighestPixelGainWhenTheFingerIsTooFaint()
        {
            // At pixel gain 7 the simulated spread is 1 + 7 / 2 = 4.5, so a 30-level ridge swing
            // becomes only about 135 grey levels, short of the 180 the other test asks for.
            var exposureResult = ExposureControl(new SimulatedSensorApi(FpcPixelCalibrationProfile.Profile5) { FingerContrast = 30 }, 10, 0).DoCalibration();

            Assert.Equal(7, exposureResult.PixelControl.PixelGain);
        }
    }
}
