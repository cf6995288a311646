/*
 * Collects one performance sum per calibration profile and picks the profile with the lowest sum.
 * It falls back to Profile4 when even the lowest sum exceeds 6.
 */
using System.Collections.Generic;
using System.Linq;
using Integration.Sensor.Data;
using Integration.Sensor.Models.Interface;
using SensorApiNet.Enums;

namespace Integration.Sensor.Models
{
    public class PixelCalibrationDecision : IPixelCalibrationDecision
    {

        const double MaxPerformanceSum = 6;
        const FpcPixelCalibrationProfile FallbackProfile = FpcPixelCalibrationProfile.Profile4;

        
        private class PerformanceProfile
        {
            public PerformanceProfile(FpcPixelCalibrationProfile profile, double performanceSum)
            {
                Profile = profile;
                PerformanceSum = performanceSum;
            }

            public double PerformanceSum { get; set; }
            public FpcPixelCalibrationProfile Profile { get; set; }
        }

        /// <summary>
        /// Entries accumulate across calls; nothing in this class clears them.
        /// </summary>
        private readonly List<PerformanceProfile> _performanceProfiles = new List<PerformanceProfile>();

        public void Add(FpcPixelCalibrationProfile profile, PerformanceIndicator performanceIndicator)
        {
            _performanceProfiles.Add(new PerformanceProfile(profile, performanceIndicator.ImagePerformanceSum));
        }

        /// <summary>
        /// OrderBy is stable, so among equal sums the first one added wins, and a sum of exactly 6
        /// is accepted. With no entries, First throws InvalidOperationException. Example: sums of
        /// 7.2 and 6.5 give Profile4.
        /// </summary>
        public FpcPixelCalibrationProfile GetBestProfile()
        {
            var orderedProfiles = _performanceProfiles.OrderBy(p => p.PerformanceSum).ToArray();

            if (orderedProfiles.First().PerformanceSum > MaxPerformanceSum)
            {
                return FallbackProfile;
            }

            return orderedProfiles.First().Profile;
        }
    }
}
