// Stand-in for the imaging helpers (Imaging.Analysis, Imaging.Models): a grey-level histogram and image cropping.
using System;
using FpcCCore.Imaging;
using FpcCCore.Imaging.Interface;
using Imaging.Analysis.Interface;

namespace Imaging.Analysis.Interface
{
    public interface IHistogram
    {
        void CalculateHistogram(byte[] pixels);
        int CalculatePercentile(double percentile);
    }
}

namespace Imaging.Analysis
{
    public class Histogram : IHistogram
    {
        private readonly int[] _counts = new int[256];
        private int _total;

        public void CalculateHistogram(byte[] pixels)
        {
            Array.Clear(_counts);
            foreach (var pixel in pixels)
            {
                _counts[pixel]++;
            }
            _total = pixels.Length;
        }

        /// <returns>The lowest grey level at which the given percentage of the pixels is reached</returns>
        public int CalculatePercentile(double percentile)
        {
            var wanted = _total * percentile / 100;
            var reached = 0;
            for (var greyLevel = 0; greyLevel < _counts.Length; greyLevel++)
            {
                reached += _counts[greyLevel];
                if (reached >= wanted)
                {
                    return greyLevel;
                }
            }
            return _counts.Length - 1;
        }
    }
}

namespace Imaging.Models
{
    public class ImageCropParameters
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ImageManipulation
    {
        public IFpcBitmap CropImage(IFpcBitmap image, ImageCropParameters cropParameters)
        {
            var pixels = new byte[cropParameters.Width * cropParameters.Height];
            for (var row = 0; row < cropParameters.Height; row++)
            {
                Array.Copy(image.Pixels, (cropParameters.Y + row) * image.Width + cropParameters.X, pixels, row * cropParameters.Width, cropParameters.Width);
            }
            return new FpcBitmap(cropParameters.Width, cropParameters.Height, pixels);
        }
    }
}
