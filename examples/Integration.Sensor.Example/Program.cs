/*
 * Runs three calibration steps in turn against one simulated sensor and prints what each settled
 * on: automatic exposure control from a starting capture setting with a finger on, then pixel
 * calibration with the finger lifted, then the production test library's choice of profile. The
 * same sensor instance goes to all three, so any state one step leaves on it is seen by the next.
 */
using System;
using Imaging.Models;
using Integration.Sensor.Data;
using Integration.Sensor.Models;
using Logger;
using SensorApiNet;
using SensorApiNet.Enums;

namespace Integration.Sensor.Example
{
    public class Program
    {
        public static void Main()
        {
            var sensor = new SimulatedSensorApi(FpcPixelCalibrationProfile.Profile2) { FingerContrast = 80 };
            var startCaptureSettings = new CaptureSettings { AdcShift = 2, AdcGain = 10, PixelGain = 0, DacOffset = 10 };
            // The window is the middle 96 x 96 of the simulated sensor's 192 x 192 frame: 48 + 96
            // + 48 = 192 on each axis.
            var imageCropParameters = new ImageCropParameters { X = 48, Y = 48, Width = 96, Height = 96 };

            var exposureControl = new AutomaticExposureControl(sensor, startCaptureSettings, imageCropParameters);
            var imagesCaptured = 0;
            // The handler ignores the frame and only counts it, which is how this program learns
            // how many captures the exposure search took.
            exposureControl.ImageCaptured += image => imagesCaptured++;
            exposureControl.LogOutput += Console.WriteLine;
            var exposureResult = exposureControl.DoCalibration();

            Console.WriteLine($"Images captured: {imagesCaptured}");
            Console.WriteLine($"Exposure result: ADC shift {exposureResult.AdcShift}, ADC gain {exposureResult.AdcGain}, " +
                              $"pixel gain {exposureResult.PixelControl.PixelGain}, DAC offset {exposureResult.PixelControl.DacOffset}");

            // With no finger, frames show only the background, noise and the row gradient that the
            // applied profile leaves, so the pixel calibration scores the profile alone.
            sensor.FingerContrast = 0;
            var pixelCalibration = new PixelCalibration(sensor, new PerformanceCalculations(), new CaptureProfileImages(), new PixelCalibrationDecision());
            pixelCalibration.RunPixelCalibration();
            Console.WriteLine($"Pixel calibration applied: {sensor.AppliedProfile}");

            var prodTestLibPixelCalibration = new ProdTestLibPixelCalibration(new ConsoleLog());
            var bestProfile = prodTestLibPixelCalibration.GetBestPerformingCalibrationProfile(sensor.SensorType, sensor);
            Console.WriteLine($"Production test library calibration: {bestProfile}");
        }
    }
}
