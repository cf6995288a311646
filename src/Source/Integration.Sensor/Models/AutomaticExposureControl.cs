/*
 * Tunes the sensor's pixel gain and DAC offset so that captured frames give a centred histogram
 * with a target spread. DoCalibration applies the start settings, then alternates two steps:
 * CenterHistogram steps the DAC offset until the histogram lies within ±20 levels of centre, and
 * single pixel gain steps continue until the width between the 1.5th and 98.5th percentile values
 * is 180–230 or the gain reaches a limit. Every change goes to the sensor through SetPixelControl
 * on the shared _pixelControl, and each frame is raised through ImageCaptured. MeasureWidth reads
 * the histogram of the last capture, so it must follow one.
 */
using System;
using FpcCCore.Imaging.Interface;
using Imaging.Analysis;
using Imaging.Analysis.Interface;
using Imaging.Models;
using Integration.Sensor.Data;
using Integration.Sensor.Helpers;
using SensorApiNet.Interface;
using SensorApiNet.Structs;

namespace Integration.Sensor.Models
{
    public delegate void ImageExposureEventHandler(IFpcBitmap fpcBitmapImage);

    public class AutomaticExposureControl
    {
        /// <summary>
        /// Inclusive band of widths: with 180–230, a width of 179 is TooNarrow and 231 is TooWide.
        /// </summary>
        private class Range
        {
            public enum WithinRange
            {
                TooWide,
                TooNarrow,
                Ok
            }

            public Range(int lowerLimit, int higherLimit)
            {
                Lower = lowerLimit;
                Higher = higherLimit;
            }

            private int Lower { get; }
            private int Higher { get; }

            public WithinRange IsWithinRange(int width)
            {
                if (width >= Lower && width <= Higher)
                {
                    return WithinRange.Ok;
                }
                if (width < Lower)
                {
                    return WithinRange.TooNarrow;
                }
                if (width > Higher)
                {
                    return WithinRange.TooWide;
                }

                throw new Exception("Fatal unexpected error");
            }
        }

        /// <summary>
        /// Assigned only in InitializeCalibrationFactorsFromSensorType. The public CenterHistogram
        /// reads _allowedDistanceRange, which stays 0 until DoCalibration has run InitialSettings.
        /// </summary>
        private Range _desiredWidth;
        private int _allowedDistanceRange;

        private readonly IHistogram _histogram;
        private readonly ImageManipulation _imageManipulation;
        private readonly ImageCropParameters _imageCropParameters;
        private readonly ISensorApi _sensorApi;
        /// <summary>
        /// Working pixel settings, changed in place by every gain and offset step and sent whole to
        /// the sensor after each change.
        /// </summary>
        private PixelControl _pixelControl;
        private readonly byte _startDacOffset;
        private readonly byte _startPixelGain;
        private readonly byte _adcShift;
        private readonly byte _adcGain;

        private readonly int CalibrationSafetyTimerInSeconds = 10;
        private readonly int CenterHistogramSafetyTimerInSeconds = 5;

        private const byte MinPixelGain = 0x00;
        private const byte MaxPixelGain = 0x07;

        private const byte MinDacOffset = 0x00;
        private const byte MaxDacOffset = 0x7F;

        /// <summary>
        /// Histogram levels assumed per DAC offset step; PredictNewDacOffset adds the
        /// DacOffsetCompTable entry for the current pixel gain.
        /// </summary>
        private const double DacOffsetStep = 2.55;

        /// <summary>
        /// Percentile values bound the width instead of the extreme values, so a few outlying
        /// pixels do not set it.
        /// </summary>
        private const double LowerPercentile = 1.5;
        private const double HigherPercentile = 98.5;

        private const int MinPixelValue = 0;
        private const int MaxPixelValue = 255;

        /// <summary>
        /// Indexed by pixel gain, so it needs an entry for each gain from 0x00 to 0x07.
        /// </summary>
        private static readonly int[] DacOffsetCompTable = {0, 1, 3, 4, 6, 7, 9, 10};

        public event ImageExposureEventHandler ImageCaptured;
        public event LogOutput LogOutput;

        public AutomaticExposureControl(ISensorApi sensorApi, CaptureSettings startCaptureSettings, ImageCropParameters imageCropParameters)
        {
            _sensorApi = sensorApi;
            _histogram = new Histogram();
            _adcShift = startCaptureSettings.AdcShift;
            _adcGain = startCaptureSettings.AdcGain;
            _startDacOffset = startCaptureSettings.DacOffset;
            _startPixelGain = startCaptureSettings.PixelGain;
            _imageManipulation = new ImageManipulation();
            _imageCropParameters = imageCropParameters;
        }

        private void InitializeCalibrationFactorsFromSensorType()
        {
            var sensorType = _sensorApi.SensorType;

            _desiredWidth = new Range(180, 230);
            _allowedDistanceRange = 20;
        }

        /// <summary>
        /// InitialSettings must run first, since it creates _pixelControl and the width band.
        /// Throws SafetyTimerExpiredException or DacOffsetException when tuning cannot finish.
        /// </summary>
        public ExposureResult DoCalibration()
        {
            InitialSettings();

            InitialDacOffset();
            
            CenterHistogram();

            var lastMeasuredWidth = MeasureWidth();
            var withingRange = _desiredWidth.IsWithinRange(lastMeasuredWidth);

            var safetyTimer = new SafetyTimer(CalibrationSafetyTimerInSeconds);

            // Each pass moves pixel gain by one, then re-centres and re-measures. Example: a width
            // of 240 is TooWide, so gain drops from 3 to 2. A width of 150 at gain 7 breaks out of
            // the loop with the width still out of band.
            while (withingRange != Range.WithinRange.Ok)
            {
                // After 10 seconds the whole calibration aborts with this exception instead of
                // returning a result.
                safetyTimer.ThrowExceptionIfExpired($"Timeout while performing calibration. (Timeout {safetyTimer.TimeoutInSeconds} sec. Iterations {safetyTimer.NumberOfIterations})");

                if (withingRange == Range.WithinRange.TooWide)
                {
                    if (_pixelControl.PixelGain == MinPixelGain)
                    {
                        OnLogOutput("Pixel Gain already minned out :-), image finished");
                        break;
                    }
                    DecreasePixelGain();
                }
                else if (withingRange == Range.WithinRange.TooNarrow)
                {
                    if (_pixelControl.PixelGain == MaxPixelGain)
                    {
                        OnLogOutput("Pixel Gain already maxed out, image finished");
                        break;
                    }
                    IncreasePixelGain();
                }

                CenterHistogram();
                lastMeasuredWidth = MeasureWidth();
                OnLogOutput($"--> Width {lastMeasuredWidth}");
                withingRange = _desiredWidth.IsWithinRange(lastMeasuredWidth);
                OnLogOutput($"--> withingRange {withingRange}");
            }

            OnLogOutput($"Pixel Gain: {_pixelControl.PixelGain}");
            OnLogOutput($"DAC Offset: {_pixelControl.DacOffset}");
            OnLogOutput($"ADC Gain: {_adcGain}");
            OnLogOutput($"ADC Shift: {_adcShift}");

            var exposureResult = new ExposureResult(_adcShift, _adcGain, _pixelControl);
            OnLogOutput($"Finished!");
                
            return exposureResult;
        }

        private void InitialSettings()
        {
            _pixelControl = new PixelControl
            {
                DacOffset = _startDacOffset,
                EnableDacOffset = true,
                EnableDacOffsetRangeCompression = true,
                PixelGain = _startPixelGain
            };

            _sensorApi.SetCaptureMode(SensorApiNet.Enums.FpcSamplingMode.Normal);
            _sensorApi.SetPixelControl(_pixelControl);
            _sensorApi.SetAdcShiftGain(_adcShift, _adcGain);

            InitializeCalibrationFactorsFromSensorType();
        }

        /// <summary>
        /// Captures one uncropped frame only to log when the 1.5th percentile value is 0 or the
        /// 98.5th is 255. It changes no settings, and the first capture in CenterHistogram replaces
        /// its histogram.
        /// </summary>
        private void InitialDacOffset()
        {
            var image = _sensorApi.CaptureSingleFrame();
            OnImageCaptured(image);
            _histogram.CalculateHistogram(image.Pixels);
            var low = _histogram.CalculatePercentile(LowerPercentile);
            var high = _histogram.CalculatePercentile(HigherPercentile);
            if (low == MinPixelValue || high == MaxPixelValue)
            {
                OnLogOutput("Not even preasure");
            }
        }

        /// <summary>
        /// No bound check here; DoCalibration tests MinPixelGain first, which keeps the gain a
        /// valid DacOffsetCompTable index.
        /// </summary>
        private void DecreasePixelGain()
        {
            _pixelControl.PixelGain--;
            _sensorApi.SetPixelControl(_pixelControl);
            OnLogOutput($"**-> Decrease Pixel Gain, new pixel gain {_pixelControl.PixelGain}");
        }

        private void IncreasePixelGain()
        {
            _pixelControl.PixelGain++;
            _sensorApi.SetPixelControl(_pixelControl);
            OnLogOutput($"**-> Increase Pixel Gain, new pixel gain {_pixelControl.PixelGain}");
        }
        
        /// <summary>
        /// Reads the histogram of the latest capture, which is the last frame taken in
        /// CenterHistogram. Example: percentile values 30 and 220 give a width of 190, inside
        /// 180–230.
        /// </summary>
        private int MeasureWidth()
        {
            int lowerBound = _histogram.CalculatePercentile(LowerPercentile);
            int upperBound = _histogram.CalculatePercentile(HigherPercentile);
        
            return upperBound - lowerBound;
        }
        
        /// <summary>
        /// Makes one predicted jump in DAC offset, then single steps until centred, with each step
        /// capturing a new cropped frame. A positive distance raises the offset and a negative one
        /// lowers it. Ends with SafetyTimerExpiredException after 5 seconds, or DacOffsetException
        /// at an offset limit.
        /// </summary>
        public void CenterHistogram()
        {
            int distanceFromCenter = CaptureImageCalculateDistanceFromCenter();

            if (IsHistogramCentered(distanceFromCenter))
            {
                OnLogOutput("Histogram already centered");
                return;
            }

            _pixelControl.DacOffset = PredictNewDacOffset(_pixelControl.DacOffset, _pixelControl.PixelGain, distanceFromCenter);
            _sensorApi.SetPixelControl(_pixelControl);

            distanceFromCenter = CaptureImageCalculateDistanceFromCenter();
            var safetyTimer = new SafetyTimer(CenterHistogramSafetyTimerInSeconds);
            while (!IsHistogramCentered(distanceFromCenter))
            {
                safetyTimer.ThrowExceptionIfExpired($"Timeout while trying to center histogram. (Timeout {safetyTimer.TimeoutInSeconds} sec. Iterations {safetyTimer.NumberOfIterations})");
                
                OnLogOutput($" Calculate new distance {distanceFromCenter}");
                OnLogOutput($"");
                if (distanceFromCenter > 0)
                {
                    OnLogOutput("Increase DAC Offset");
                    IncreaseDacOffset();
                }
                else
                {
                    OnLogOutput("Decrease DAC Offset");
                    DecreaseDacOffset();
                }

                distanceFromCenter = CaptureImageCalculateDistanceFromCenter();
            }
            OnLogOutput("Histogram centered");
        }

        /// <summary>
        /// Converts the distance into DAC steps by dividing it by 2.55 plus the pixel-gain
        /// compensation, adds the result to the current offset, truncates toward zero and clamps to
        /// 0x00–0x7F. Example: offset 50, gain 2 (compensation 3) and distance 30 give 50 + 30 /
        /// 5.55 = 55.4, which is set as 55. A distance of −30 gives 44.6, set as 44.
        /// </summary>
        private byte PredictNewDacOffset(byte dacOffset, byte pixelGain, int distanceFromCenter)
        {
            OnLogOutput($" Predict new dacoffset, distance {distanceFromCenter}");
            // With the tolerance of 20, the distance here exceeds 20, so even the largest divisor
            // (12.55 at gain 7) gives at least one step: 21 / 12.55 = 1.67.
            var newDacOffset = (int) (dacOffset + distanceFromCenter /
                           (DacOffsetStep + DacOffsetCompTable[pixelGain]));
            if (newDacOffset < MinDacOffset)
            {
                OnLogOutput($" DAC Offset {newDacOffset} can not be set, lowest value {MinDacOffset}, set to min");
                newDacOffset = MinDacOffset;
            }
            if (newDacOffset > MaxDacOffset)
            {
                OnLogOutput($" DAC Offset {newDacOffset} can not be set, highest value {MaxDacOffset}, set to max");
                newDacOffset = MaxDacOffset;
            }
            
            OnLogOutput($" old DAC Offset:  {dacOffset}, new {newDacOffset} ");
            return (byte)newDacOffset;
        }

        /// <summary>
        /// Throws DacOffsetException at 0x7F rather than leave the range that PredictNewDacOffset
        /// clamps to; DecreaseDacOffset does the same at 0x00.
        /// </summary>
        private void IncreaseDacOffset()
        {
            if (_pixelControl.DacOffset == MaxDacOffset)
            {
                throw new DacOffsetException($"DAC Offset can not be bigger than {MaxDacOffset}");
            }
            _pixelControl.DacOffset++;
            _sensorApi.SetPixelControl(_pixelControl);
        }

        private void DecreaseDacOffset()
        {
            if (_pixelControl.DacOffset == MinDacOffset)
            {
                throw new DacOffsetException($"DAC Offset can not be lower than {MinDacOffset}");
            }

            _pixelControl.DacOffset--;
            _sensorApi.SetPixelControl(_pixelControl);
        }

        /// <returns>Negative value means that the histogram is to the right of the center</returns>
        private int CaptureImageCalculateDistanceFromCenter()
        {
            // Each call refreshes the histogram that MeasureWidth later reads.
            var image = _sensorApi.CaptureSingleFrame();
            image = _imageManipulation.CropImage(image, _imageCropParameters);
            OnImageCaptured(image);
            _histogram.CalculateHistogram(image.Pixels);
            var low = _histogram.CalculatePercentile(LowerPercentile);
            var high = _histogram.CalculatePercentile(HigherPercentile);
            if (low == MinPixelValue || high == MaxPixelValue)
            {
                OnLogOutput($"**** Saturated pixels (Not even preasure) ********");
            }
            var distanceLeftOrigin = low;
            var distanceFromRightEnd = (MaxPixelValue - high);

            // Half the difference between the free space above the high percentile value and below
            // the low one, with integer division truncating toward zero. Example: low 40 and high
            // 200 give (55 − 40) / 2 = 7, so the histogram sits 7 levels left of centre, within
            // the ±20 tolerance.
            var inexactDistanceFromCenter = (distanceFromRightEnd - distanceLeftOrigin) / 2;


            OnLogOutput($"L {distanceLeftOrigin}   H {distanceFromRightEnd}, Distance: {inexactDistanceFromCenter}");

            return inexactDistanceFromCenter;
        }

        /// <summary>
        /// Inclusive tolerance: a distance of exactly ±20 counts as centred, but 21 does not.
        /// </summary>
        private bool IsHistogramCentered(int distanceFromCenter)
        {
            if (Math.Abs(distanceFromCenter) > _allowedDistanceRange)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Null-conditional invoke, so nothing is raised when no handler is attached.
        /// </summary>
        private void OnLogOutput(string message)
        {
            LogOutput?.Invoke(message);
        }

        private void OnImageCaptured(IFpcBitmap exposureImage)
        {
            ImageCaptured?.Invoke(exposureImage);
        }
    }
}
