/*
 * Checks the pixel calibration pieces: the score of one frame, the choice of a profile from five
 * scores, the full run on the simulated sensor, and the production test library path with a known
 * and an unknown product type. Hand-made frames are used where the exact score matters. The
 * simulated sensor is used where only the chosen profile is checked, because its matching profile
 * leaves no row gradient.
 */
using System;
using FpcCCore;
using FpcCCore.Imaging;
using FpcCCore.Imaging.Interface;
using Integration.Sensor.Data;
using Integration.Sensor.Models;
using Logger;
using SensorApiNet;
using SensorApiNet.Enums;
using Xunit;

namespace Integration.Sensor.Tests
{
    public class PixelCalibrationTests
    {
        /// <summary>
        /// This log only counts calls, so a test can check whether an error was logged.
        /// </summary>
        private class ErrorCountingLog : ILog
        {
            public int Errors { get; private set; }

            public void Error(string message, Exception exception, string source)
            {
                Errors++;
            }
        }

        private static IFpcBitmap Frame(Func<int, byte> rowValue)
        {
            var pixels = new byte[192 * 192];
            for (var i = 0; i < pixels.Length; i++)
            {
                // Pixels are row-major, so i / 192 is the row and every pixel in a row gets the
                // same value.
                pixels[i] = rowValue(i / 192);
            }
            return new FpcBitmap(192, 192, pixels);
        }

        [Fact]
        public void PerformanceCalculationsScoresAnEvenFrameNearZeroAndAGradientByItsSlope()
        {
            var performanceCalculations = new PerformanceCalculations();

            var even = performanceCalculations.CalculatePerformanceIndicator(Frame(row => 100));
            // Rows run 0 to 191 from top to bottom, so the rise across the frame is 191, the value
            // the Slope assertion expects.
            var gradient = performanceCalculations.CalculatePerformanceIndicator(Frame(row => (byte)row));

            Assert.Equal(0, even.ImagePerformanceSum, 6);
            Assert.Equal(191, gradient.Slope, 6);
            Assert.True(gradient.ImagePerformanceSum > even.ImagePerformanceSum);
        }

        [Theory]
        [InlineData(6.0, FpcPixelCalibrationProfile.Profile3)]
        [InlineData(6.1, FpcPixelCalibrationProfile.Profile4)]
        public void PixelCalibrationDecisionPicksTheLowestScoreUnlessItIsOverSix(double lowestScore, FpcPixelCalibrationProfile expected)
        {
            var decision = new PixelCalibrationDecision();
            // Index i is profile i in enum order, so the lowest score belongs to Profile3. At 6.1
            // the expected answer is Profile4 even though its score of 8 is not the lowest, so
            // above six the decision falls back to Profile4 rather than picking the next best.
            var scores = new[] { 9, 7, lowestScore, 8, 10 };
            for (var i = 0; i < scores.Length; i++)
            {
                decision.Add((FpcPixelCalibrationProfile)i, new PerformanceIndicator(0, 0, 0, 0, scores[i]));
            }

            Assert.Equal(expected, decision.GetBestProfile());
        }

        [Fact]
        public void RunPixelCalibrationAppliesTheSensorsMatchingProfile()
        {
            // FingerContrast is left at 0, and Profile5 is the only profile whose frames carry no
            // row gradient.
            var sensor = new SimulatedSensorApi(FpcPixelCalibrationProfile.Profile5);

            new PixelCalibration(sensor, new PerformanceCalculations(), new CaptureProfileImages(), new PixelCalibrationDecision()).RunPixelCalibration();

            Assert.Equal(FpcPixelCalibrationProfile.Profile5, sensor.AppliedProfile);
        }

        [Theory]
        [InlineData(fpc_product_type_t.FPC_PRODUCT_TYPE_192X192, FpcPixelCalibrationProfile.Profile5, 0)]
        [InlineData((fpc_product_type_t)99, FpcPixelCalibrationProfile.Profile4, 1)]
        public void ProdTestLibPixelCalibrationReturnsTheMatchingProfileOrLogsAndFallsBackToProfile4(fpc_product_type_t productType, FpcPixelCalibrationProfile expected, int expectedErrors)
        {
            var log = new ErrorCountingLog();

            var profile = new ProdTestLibPixelCalibration(log).GetBestPerformingCalibrationProfile(productType, new SimulatedSensorApi(FpcPixelCalibrationProfile.Profile5));

            Assert.Equal(expected, profile);
            Assert.Equal(expectedErrors, log.Errors);
        }
    }
}
