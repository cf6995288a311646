/*
 * Declares a contract that captures calibration images from a sensor and returns them as bitmaps
 * keyed by pixel calibration profile.
 */
using FpcCCore.Imaging.Interface;
using SensorApiNet.Enums;
using SensorApiNet.Interface;
using System.Collections.Generic;

namespace Integration.Sensor.Models.Interface
{
    public interface ICaptureProfileImages
    {
        Dictionary<FpcPixelCalibrationProfile, IFpcBitmap> CaptureCalibrationImages(ISensorApi sensor);
    }
}
