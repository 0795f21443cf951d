using System.Collections.Generic;

namespace QuasaRio.Utility.CommonModels
{
    /// <summary>
    /// 统一分页结果格式
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PageResult<T>
    {

        /// <summary>
        /// 当前页
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 每页数量
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// /总数量
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// 数据集合
        /// </summary>
        public IEnumerable<T> Rows { get; set; }
    }


}
