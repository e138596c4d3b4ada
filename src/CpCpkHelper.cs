/*
 * Computes process capability figures and histogram buckets from measurement values. GetR_S_ trims
 * the list to whole SubGroup-sized groups and averages their ranges and sample deviations.
 * GetCpList divides that mean range by d2 to get sigma, while GetPpList uses the overall deviation
 * from GetSigma. Both trim the caller's list in place, so the list is shorter afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAL
{
    public static class CpCpkHelper 
    {
        /// <summary>
        /// Must be nonzero: both trimming steps take the count modulo it, and zero throws
        /// DivideByZeroException.
        /// </summary>
        public static int SubGroup { get; set; } = 5;

        public static double d2 { get; set; } = 2.326;

        public static double D4 { get; set; } = 2.114;
        public static double A2 { get; set; } = 0.577;
        public static double D3 { get; set; } = 0;

        public static double B3 { get; set; } = 0;
        public static double B4 { get; set; } = 1.964;

        public static double GetAverage(List<string> data)
        {
            //先计算均值

            List<double> NewData = data.Select(double.Parse).ToList();

            // Each string goes through double.Parse with the current culture. An empty list gives
            // 0/0, which is NaN, not an exception.
            double Average = NewData.Sum() / NewData.Count;

            return Average;
        }

        public static double GetSigma(List<string> data)
        {
            List<double> NewData = data.Select(double.Parse).ToList();

            double Average = NewData.Average();

            double sum = NewData.Sum(x => Math.Pow((x - Average), 2));

            // Divides by n - 1, so a single value gives 0/0 = NaN.
            double Sigma = Math.Sqrt((sum / (NewData.Count - 1)));
            return Sigma;
        }

        public static List<double> GetR_S_(List<string> data)
        {
            //合理子分组
            int RemoveData = data.Count() % SubGroup;

            // e.g. with 12 values and SubGroup 5, RemoveData is 2, so the last two are removed
            // from the caller's list and two groups remain.
            data.RemoveRange(data.Count() - RemoveData, RemoveData);
            List<double> NewData = data.Select(double.Parse).ToList();

            List<double> R = new List<double>();

            List<double> S = new List<double>();

            List<double> result = new List<double>();

            for (int i = 0; i <= NewData.Count() / SubGroup - 1; i++)
            {
                List<double> MinMax = NewData.GetRange(SubGroup * i, SubGroup);
                R.Add(MinMax.Max() - MinMax.Min());
                // Reads the trimmed strings at the same offsets as NewData, so each S entry covers
                // the same values as its R entry.
                S.Add(GetSigma(data.GetRange(SubGroup * i, SubGroup)));
            }

            // Fewer values than SubGroup leave R empty, and Average then throws
            // InvalidOperationException.
            result.Add(R.Average());
            result.Add(S.Average());

            return result;
        }

        public static List<double> GetCpList(List<string> data, double USL, double LSL)
        {
            //{Cp, CpkUpp, CpkLow, Cpk }
            double sigma = GetR_S_(data)[0] / d2;
            // e.g. a mean range of 2.326 gives sigma 1, and USL 10 with LSL 4 gives Cp = 6 / 6 =
            // 1.
            double Cp = (USL - LSL) / (6 * sigma);
            // Runs after GetR_S_ has trimmed data, so only the grouped values are averaged.
            double Average = GetAverage(data);

            double CpkUpp = (USL - Average) / (3 * sigma);

            double CpkLow = (Average - LSL) / (3 * sigma);
            // With average 8, CpkUpp = 2/3 and CpkLow = 4/3, so Cpk is about 0.67, the side nearer
            // its limit.
            double Cpk = Math.Min(CpkUpp, CpkLow);
            return new List<double> { Cp, CpkUpp, CpkLow, Cpk };

        }

        public static List<double> GetPpList(List<string> data, double USL, double LSL)
        {
            //Ppk计算，只要样本记录大于基数，默认算一组

            //{Pp, PpkLow, PpkUpp, Ppk }
            int RemoveData = data.Count() % SubGroup;

            data.RemoveRange(data.Count() - RemoveData, RemoveData);

            double GS = GetSigma(data);

            double GA = GetAverage(data);

            double Pp = (USL - LSL) / (6 * GS);

            double PpkUpp = (USL - GA) / (3 * GS);

            double PpkLow = (GA - LSL) / (3 * GS);

            double Ppk = Math.Min(PpkLow, PpkUpp);

            // Lower comes before upper here, the reverse of GetCpList's order.
            return new List<double> { Pp, PpkLow, PpkUpp, Ppk };

        }

        /// <summary>
        /// 获取直方图统计数据（0-Key，1-Value）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetHistogramData(List<double> data)
        {
            if (data.Count == 0)
            {
                return new Dictionary<string, string>();
            }

            // e.g. 10 values give k = 3 buckets.
            int k = (int)Math.Sqrt(data.Count());

            double interval = ((data.Max() - data.Min()) / k);

            List<int> valueCount = new List<int>();

            for (int i = 0; i <= k - 1; i++)
            {
                valueCount.Add(0);
            }

            for (int i = 0; i <= data.Count() - 1; i++)
            {
                if (interval == 0)
                {
                    valueCount[0] = valueCount[0] + 1;
                }
                else
                {
                    int index = (int)Math.Floor((data[i] - data.Min()) / interval);

                    if (index == k)
                    {
                        // The maximum lands at index k and goes into the last bucket: with min 0,
                        // max 9 and interval 3, the value 9 gives 3 and is stored at 2.
                        index--;
                    }

                    valueCount[index] = valueCount[index] + 1;
                }
            }
            //计算区间值范围
            List<string> valueRange = new List<string>();

            if (interval == 0)
            {
                // When all values are equal, including a single value, there is one bucket,
                // labelled with the minimum on both sides.
                var rangeLabel = data.Min() + "-" + data.Min();
                valueRange.Add(rangeLabel);
            }
            else
            {
                for (int i = 0; i <= k - 1; i++)
                {
                    // Default double formatting gives keys such as "0-3", "3-6" and "6-9" for the
                    // example above, each mapped to its count as a string.
                    string rangeLabel = (i * interval + data.Min()) + "-" + ((i + 1) * interval + data.Min());
                    valueRange.Add(rangeLabel);
                }
            }
            //统计结果返回
            Dictionary<string, string> DicData = new Dictionary<string, string>();

            if (interval == 0)
            {
                DicData.Add(valueRange[0], valueCount[0].ToString());
            }
            else
            {
                for (int i = 0; i <= k - 1; i++)
                {
                    DicData.Add(valueRange[i], valueCount[i].ToString());
                }
            }
            return DicData;
        }
    }
}
