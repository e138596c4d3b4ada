using System;

namespace DAL
{
   /// <summary>
   /// One tolerance limit pair for a car type, measuring point and dimension; stored in TTolerance.
   /// </summary>
   public class TToleranceModel
    {
        public int? Id { get; set; }   
        /// <summary>
        /// 车型代号
        /// </summary>
        public string CarType { get; set; }   
        /// <summary>
        /// 测点名称
        /// </summary>
        public string MeasurePointName { get; set; }   
        /// <summary>
        /// 尺寸名称
        /// </summary>
        public string DimensionName { get; set; }   

        /// <summary>
        /// 公差下限
        /// </summary>
        public Double  TolLower { get; set; }   
        /// <summary>
        /// 公差上限
        /// </summary>
        public Double TolUpper { get; set; }   

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }   

        /// <summary>
        /// Stored as text, so its format is whatever the caller supplies.
        /// </summary>
        public string CreateTime { get; set; }
     
    }
}
