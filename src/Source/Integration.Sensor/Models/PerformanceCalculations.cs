/*
 * Scores one test capture image for pixel calibration. A quadratic fitted down each column gives a
 * smooth surface, and the slope is the mean of its bottom row minus the mean of its top row.
 * Quadratics fitted along each row of that surface are subtracted from it, and the population
 * standard deviation of the top row of the difference is the mismatch. Subtracting the column
 * surface from the raw pixels gives a noise image, whose rows 5–14 and 177–186 yield the top and
 * bottom noise. The four values are combined into a weighted sum, where lower is better.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FpcCCore.Imaging.Interface;
using Integration.Sensor.Data;
using Integration.Sensor.Models.Interface;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;

namespace Integration.Sensor.Models
{
    public class PerformanceCalculations : IPerformanceCalculations
    {
        /// <summary>
        /// Weights for CalculateImagePerformanceSum. Each applies to the square of its metric, so
        /// per unit squared, slope counts 50 times less than mismatch.
        /// </summary>
        private const double MisMatchWeight = 4;
        private const double TopNoiseWeight = 2;
        private const double BottomNoiseWeight = 2;
        private const double SlopeWeight = 0.08;

        /// <summary>
        /// The image must be at least 187 rows high, since bottom noise reads rows up to 186; a
        /// shorter image throws IndexOutOfRangeException.
        /// </summary>
        public PerformanceIndicator CalculatePerformanceIndicator(IFpcBitmap testCapImage)
        {
            var fitDataFromColumn = GetColumnFitData(testCapImage);

            var slope = CalculateSlope(testCapImage, fitDataFromColumn);
            // Fit arrays are indexed [x, y] throughout, so GetLength(0) is the width.
            var fitDataArrayFromColumn = ConvertColumnFitDataToArrays(fitDataFromColumn, testCapImage.Width, testCapImage.Height);

            var fitDataImageFromColumn = GetFitDataArray(fitDataArrayFromColumn);

            var rowFitData = GetRowFitData(fitDataImageFromColumn, testCapImage.Width, testCapImage.Height);
            var fitDataArrayFromRow = ConvertRowFitDataToArrays(rowFitData, testCapImage.Width, testCapImage.Height);
            // Row fits minus column fits; only the top row, y = 0, is used for the mismatch.
            var substractedFitData = SubstractFitData(fitDataArrayFromColumn, fitDataArrayFromRow);

            var mismatch = Statistics.PopulationStandardDeviation(GetTopRow(substractedFitData));
            var noiseImage = CreateNoiseImage(testCapImage, fitDataImageFromColumn);
            var topNoise = Statistics.PopulationStandardDeviation(GetPixelsFromRows(noiseImage, 5, 15, testCapImage.Width));
            var bottomNoise = Statistics.PopulationStandardDeviation(GetPixelsFromRows(noiseImage, 177, 187, testCapImage.Width));
            var performanceSum = CalculateImagePerformanceSum(mismatch, topNoise, bottomNoise, slope);
            var performanceIndicator = new PerformanceIndicator(slope, mismatch, bottomNoise, topNoise, performanceSum);
            return performanceIndicator;
        }

        /// <summary>
        /// Example: mismatch 0.5, top noise 1, bottom noise 1 and slope 5 give 4·0.25 + 2·1 + 2·1 +
        /// 0.08·25 = 7, which is above the limit of 6 that PixelCalibrationDecision applies to the
        /// best profile.
        /// </summary>
        private double CalculateImagePerformanceSum(double mismatch, double topNoise, double bottomNoise, double slope)
        {
            var mismatchWithWeigth = MisMatchWeight * Math.Pow(mismatch, 2);
            var topNoiseWithWeigth = TopNoiseWeight * Math.Pow(topNoise, 2);
            var bottomNoiseWithWeigth = BottomNoiseWeight * Math.Pow(bottomNoise, 2);
            var slopeNoiseWithWeigth = SlopeWeight * Math.Pow(slope, 2);
            var result = mismatchWithWeigth + topNoiseWithWeigth + bottomNoiseWithWeigth + slopeNoiseWithWeigth;
            return result;
        }

        /// <summary>
        /// Fits y = c0 + c1·x + c2·x² by QR least squares; MathNet returns the coefficients lowest
        /// order first. The fit is evaluated at i, which matches indexing[i] because callers build
        /// indexing as 0, 1, 2, … n−1.
        /// </summary>
        private double[] GetFitData(double[] indexing, double[] data)
        {
            var coeff = Fit.Polynomial(indexing, data, 2, DirectRegressionMethod.QR);
            var fitData = new double[indexing.Length];
            for (var i = 0; i < fitData.Length; i++)
            {
                fitData[i] = CalculateFit(coeff, i);
            }
            return fitData;
        }

        private double CalculateFit(double[] coeff, int n)
        {
            var result = coeff[0] + (coeff[1] * n) + (coeff[2] * Math.Pow(n, 2));
            return result;
        }

        /// <summary>
        /// Copies rows from startRow up to but excluding endRow from a row-major image. Example:
        /// rows 5 to 15 with width 8 give 10 × 8 = 80 values.
        /// </summary>
        private double[] GetPixelsFromRows(double[] noiseImage, int startRow, int endRow, int width)
        {
            var noiseData = new double[(endRow - startRow) * width];
            var noiseCounter = 0;
            for (var rowIndex = startRow; rowIndex < endRow; rowIndex++)
            {
                var startIndex = rowIndex * width;
                for (var i = 0; i < width; i++)
                {
                    var pixelIndex = startIndex + i;
                    noiseData[noiseCounter] = noiseImage[pixelIndex];
                    noiseCounter++;
                }
            }
            return noiseData;
        }

        /// <summary>
        /// Flattens an [x, y] array into row-major order, so that index y·width + x lines up with
        /// the image's Pixels.
        /// </summary>
        private double[] GetFitDataArray(double[,] fitDataFromColumn)
        {
            var width = fitDataFromColumn.GetLength(0);
            var height = fitDataFromColumn.GetLength(1);

            var array = new double[width * height];

            for (var rowIndex = 0; rowIndex < height; rowIndex++)
            {
                var startIndex = rowIndex * width;
                for (var i = 0; i < width; i++)
                {
                    var pixelIndex = startIndex + i;
                    array[pixelIndex] = fitDataFromColumn[i, rowIndex];
                }
            }
            return array;
        }

        /// <summary>
        /// Residual of each raw pixel after its column fit is removed; both arrays share row-major
        /// indexing.
        /// </summary>
        private double[] CreateNoiseImage(IFpcBitmap testCapImage, double[] fitDataFromColumn)
        {
            //Substract fit
            var width = testCapImage.Width;
            var height = testCapImage.Height;
            var noiseImage = new double[testCapImage.Width * testCapImage.Height];
            for (var rowIndex = 0; rowIndex < height; rowIndex++)
            {
                var startIndex = rowIndex * width;
                for (var i = 0; i < width; i++)
                {
                    var pixelIndex = startIndex + i;
                    noiseImage[pixelIndex] = testCapImage.Pixels[pixelIndex] - fitDataFromColumn[pixelIndex];
                }
            }
            return noiseImage;
        }

        /// <summary>
        /// Collects the x values at y = 0; the list length is the image width.
        /// </summary>
        private List<double> GetTopRow(double[,] substractedFitData)
        {
            var ret = new List<double>();
            for (var i = 0; i < substractedFitData.GetLength(0); i++)
            {
                ret.Add(substractedFitData[i, 0]);
            }
            return ret;
        }

        private double[,] SubstractFitData(double[,] fitDataFromColumn, double[,] fitDataFromRow)
        {
            var xWidth = fitDataFromColumn.GetLength(0);
            var yWidth = fitDataFromColumn.GetLength(1);
            var substractedFitData = new double[fitDataFromColumn.GetLength(0), fitDataFromColumn.GetLength(1)];

            for (var y = 0; y < yWidth; y++)
            {
                for (var x = 0; x < xWidth; x++)
                {
                    substractedFitData[x, y] = fitDataFromRow[x,y] - fitDataFromColumn[x , y];
                }
            }
            return substractedFitData;
        }

        /// <summary>
        /// rowFitData is keyed by row and indexed by x, the reverse of the column form below.
        /// </summary>
        private double[,] ConvertRowFitDataToArrays(Dictionary<int, double[]> rowFitData, int width, int height)
        {
            var fitDataArray = new double[width, height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    fitDataArray[x, y] = rowFitData[y][x];
                }
            }
            return fitDataArray;
        }

        /// <summary>
        /// columnFitData is keyed by column and indexed by row, so [x][y] becomes [x, y].
        /// </summary>
        private double[,] ConvertColumnFitDataToArrays(Dictionary<int, double[]> columnFitData, int width, int height)
        {
            var fitDataArray = new double[width, height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    fitDataArray[x, y] = columnFitData[x][y];
                }
            }
            return fitDataArray;
        }

        /// <summary>
        /// Fits each row of the flattened column-fit surface against x = 0 … width−1, keyed by row
        /// index.
        /// </summary>
        private Dictionary<int, double[]> GetRowFitData(double[] imageArray, int width, int height)
        {
            var wIndex = new double[width];
            for (var i = 0; i < width; i++)
            {
                wIndex[i] = i;
            }
            var fitData = new Dictionary<int, double[]>();
            for (var rowIndex = 0; rowIndex < height; rowIndex++)
            {
                var entireRow = GetEntireRow(imageArray, rowIndex, width);
                var fitDataFromRow = GetFitData(wIndex, entireRow);
                fitData.Add(rowIndex, fitDataFromRow);
            }
            return fitData;
        }

        private double[] GetEntireRow(double[] imageArray, int rowNumber, int width)
        {
            var array = new double[width];
            Array.Copy(imageArray, rowNumber * width, array, 0, width);
            return array;
        }

        /// <summary>
        /// Fits one quadratic per column against row index 0 … height−1, keyed by column.
        /// </summary>
        private Dictionary<int, double[]> GetColumnFitData(IFpcBitmap testCapImage)
        {
            var hIndex = new double[testCapImage.Height];
            for (var i = 0; i < testCapImage.Height; i++)
            {
                hIndex[i] = i;
            }
            var fitData = new Dictionary<int, double[]>();
            for (var columnIndex = 0; columnIndex < testCapImage.Width; columnIndex++)
            {
                var entireColumn = GetEntireColumn(testCapImage, columnIndex);
                var fitDataFromColumn = GetFitData(hIndex, entireColumn);
                fitData.Add(columnIndex, fitDataFromColumn);
            }
            return fitData;
        }

        /// <summary>
        /// Uses the fitted values at the first and last rows, not the raw pixels. Example: if the
        /// fits average 100 at the top and 112 at the bottom, the slope is 12, and its weighted
        /// term is 0.08·144 = 11.52.
        /// </summary>
        private static double CalculateSlope(IFpcBitmap testCapImage, Dictionary<int, double[]> columnFitData)
        {
            var indexTop = 0;
            var indexBottom = testCapImage.Height - 1;
            var topSlope = new double[testCapImage.Width];
            var bottomSlope = new double[testCapImage.Width];

            for (var colIndex = 0; colIndex < testCapImage.Width; colIndex++)
            {
                topSlope[colIndex] = columnFitData[colIndex][indexTop];
                bottomSlope[colIndex] = columnFitData[colIndex][indexBottom];
            }

            var topSlopeAvg = topSlope.Average();
            var bottomSlopeAvg = bottomSlope.Average();

            var calculatedSlope = bottomSlopeAvg - topSlopeAvg;
            return calculatedSlope;
        }

        /// <summary>
        /// Walks Pixels with a stride of Width, starting at the column index, and collects Height
        /// values from a row-major image.
        /// </summary>
        private double[] GetEntireColumn(IFpcBitmap testCapImage, int columnNumber)
        {
            var array = new double[testCapImage.Height];
            var counter = 0;
            for (var i = columnNumber; i < testCapImage.Height * testCapImage.Width; i = i + testCapImage.Width)
            {
                array[counter] = testCapImage.Pixels[i];
                counter++;
            }
            return array;
        }
    }
}
