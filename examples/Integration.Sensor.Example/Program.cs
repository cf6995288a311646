using System;
using Imaging.Models;
using Integration.Sensor.Data;
using Integration.Sensor.Models;
using SensorApiNet;

namespace Integration.Sensor.Example
{
    public class Program
    {
        public static void Main()
        {
            var sensor = new SimulatedSensorApi { FingerContrast = 80 };
            var startCaptureSettings = new CaptureSettings { AdcShift = 2, AdcGain = 10, PixelGain = 0, DacOffset = 10 };
            var imageCropParameters = new ImageCropParameters { X = 48, Y = 48, Width = 96, Height = 96 };

            var exposureControl = new AutomaticExposureControl(sensor, startCaptureSettings, imageCropParameters);
            var imagesCaptured = 0;
            exposureControl.ImageCaptured += image => imagesCaptured++;
            exposureControl.LogOutput += Console.WriteLine;
            var exposureResult = exposureControl.DoCalibration();

            Console.WriteLine($"Images captured: {imagesCaptured}");
            Console.WriteLine($"Exposure result: ADC shift {exposureResult.AdcShift}, ADC gain {exposureResult.AdcGain}, " +
                              $"pixel gain {exposureResult.PixelControl.PixelGain}, DAC offset {exposureResult.PixelControl.DacOffset}");
        }
    }
}
