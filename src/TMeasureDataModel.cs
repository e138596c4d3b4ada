namespace DAL
{
    /// <summary>
    /// One measured value of one dimension at one measuring point for a vehicle; numbers are kept
    /// as strings.
    /// </summary>
    public class TMeasureDataModel
    {
        public int? Id { get; set; }
        /// <summary>
        /// /////////////////////////////////////测量值数据//////////////////
        /// </summary>
        public string CarID { get; set; }

        /// <summary>
        /// 车型代号
        /// </summary>
        public string CarType { get; set; }

        /// <summary>
        /// 测点名称
        /// </summary>
        public string MeasPointName { get; set; }

        /// <summary>
        /// 尺寸名称
        /// </summary>
        public string DimensionName { get; set; }

        public string MeasureValue { get; set; }

        /// <summary>
        /// 测量单项结果
        /// </summary>
        public string MeasureItemResult { get; set; }

        public string NormalValue { get; set; }
        /// <summary>
        /// 测量时间
        /// </summary>
        public string MeasureDate { get; set; }
        /// <summary>
        /// 公差下限
        /// </summary>
        public string LowerTolVal { get; set; }
        /// <summary>
        /// 公差上限
        /// </summary>
        public string UpperTolVal { get; set; }

        public string Remark { get; set; }
    }
}
