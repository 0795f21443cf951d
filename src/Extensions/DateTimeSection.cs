using System;

namespace QuasaRio.Utility.Extensions
{
    /// <summary>
    /// 时间段
    /// </summary>
    public class DateTimeSection
    {
        /// <summary>
        /// 本月第几周
        /// </summary>
        public int Week { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime StopTime { get; set; }
    }
}
