/*
 * Checks CpCpkHelper's capability figures on one twelve-value sample with upper limit 20 and lower
 * limit 0, then its histogram binning. Every statistic test builds a fresh list from Data, because
 * GetR_S_ and GetPpList shorten the list they are given to whole subgroups of five.
 */
using System.Collections.Generic;
using System.Linq;
using DAL;
using Xunit;

// SQLHelper and SQLiteHelper keep static state, so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DAL.Tests
{
    public class CpCpkHelperTests
    {
        // Two whole subgroups of five (ranges 4 and 8) and two values that fill no subgroup.
        private static List<string> Data()
        {
            return new List<string> { "1", "2", "3", "4", "5", "2", "4", "6", "8", "10", "100", "100" };
        }

        [Fact]
        public void GetCpList_UsesAverageSubgroupRange_InOrderCpUppLowCpk()
        {
            // With sigma 6 / 2.326 = 2.5795, Cpu = (20 - 4.5) / (3 * 2.5795) = 2.00294 and Cpl =
            // 4.5 / 7.7386 = 0.58150, and Cpk repeats the smaller of the two.
            List<double> cp = CpCpkHelper.GetCpList(Data(), 20, 0);

            // sigma = Rbar / d2 = 6 / 2.326, average 4.5 once the trailing values are dropped.
            Assert.Equal(new[] { 1.29222, 2.00294, 0.58150, 0.58150 }, cp.Select(v => System.Math.Round(v, 5)));
        }

        [Fact]
        public void GetPpList_UsesOverallSigma_InOrderPpLowUppPpk()
        {
            List<double> pp = CpCpkHelper.GetPpList(Data(), 20, 0);

            // Overall sigma is the sample deviation over n - 1: squared deviations from 4.5 sum to
            // 72.5, so sigma = sqrt(72.5 / 9) = 2.838 and Pp = 20 / (6 * 2.838) = 1.17444.
            Assert.Equal(new[] { 1.17444, 0.52850, 1.82038, 0.52850 }, pp.Select(v => System.Math.Round(v, 5)));
        }

        [Fact]
        public void GetR_S_AndGetPpList_TrimTheCallersListToWholeSubgroups()
        {
            List<string> data = Data();
            List<double> rs = CpCpkHelper.GetR_S_(data);
            Assert.Equal(10, data.Count);
            Assert.Equal(6, rs[0], 10);
            // The second figure averages the two subgroup sample deviations, whose squared
            // deviations sum to 10 and 40 over four degrees of freedom each.
            Assert.Equal((System.Math.Sqrt(2.5) + System.Math.Sqrt(10)) / 2, rs[1], 10);

            data = Data();
            CpCpkHelper.GetPpList(data, 20, 0);
            Assert.Equal(10, data.Count);
        }

        [Fact]
        public void GetHistogramData_CountsSqrtNBins_WithTheTopValueInTheLastBin()
        {
            // Ten values spanning 0 to 10 give three bins of width 10 / 3, holding 0 to 3, then 4
            // to 6, then 7, 8 and 10.
            Dictionary<string, string> histogram = CpCpkHelper.GetHistogramData(new List<double> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 10 });

            Assert.Equal(new[] { "4", "3", "3" }, histogram.Values);
            Assert.StartsWith("0-", histogram.Keys.First());
        }

        [Fact]
        public void GetHistogramData_PutsEqualValuesInOneBin_AndNoneGivesNoBins()
        {
            Dictionary<string, string> histogram = CpCpkHelper.GetHistogramData(new List<double> { 2, 2, 2, 2 });

            Assert.Equal("4", Assert.Single(histogram).Value);
            Assert.Equal("2-2", histogram.Keys.Single());
            Assert.Empty(CpCpkHelper.GetHistogramData(new List<double>()));
        }
    }
}
