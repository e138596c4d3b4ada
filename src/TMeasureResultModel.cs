/*
 * Holds one car's measurement summary, whose properties TMeasureSQLiteDAL.InsertTMeasureResult
 * binds by name to TMeasureResult columns. The nullable ints let counts and Result stay unset, and
 * FPY and MeasureDate are carried as text.
 */
namespace DAL
{
    public class TMeasureResultModel
    {
        public int? Id { get; set; }

        /// <summary>
        /// /////////////////////////////////////测量结果//////////////////
        /// </summary>
        public string CarID { get; set; }

        public string CarType { get; set; }
        /// <summary>
        /// 测量子系统个数
        /// </summary>
        public int? SumMeasureItems { get; set; }
        /// <summary>
        /// Item counts are stored as given; nothing here checks that they add up to
        /// SumMeasureItems.
        /// </summary>
        public int? GoodMeasureItems { get; set; }
        public int? NoGoodMeasureItems { get; set; }
        public int? RejectMeasureItems { get; set; }
        /// <summary>
        /// 良品率
        /// </summary>
        public string FPY { get; set; }
        /// <summary>
        /// 测量时间
        /// </summary>
        public string MeasureDate { get; set; }
        /// <summary>
        /// 是否合格
        /// </summary>
        public int? Result { get; set; }

        public string Remark { get; set; }
    }
}
