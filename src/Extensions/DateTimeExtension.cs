/*
 * Formatting helpers for DateTime: day start and end bounds, string output that turns 1900-01-01
 * 00:00:00 into an empty string, and weekday names indexed from Sunday.
 */
using System;

namespace QuasaRio.Utility.Extensions
{
    public static class DateTimeExtension
    {
        public static DateTime DateTimeMax(this DateTime dt)
        {
            string dtstring = DateTimeToString(dt, "yyyy-MM-dd");
            // For 1900-01-01 the date part is empty, so only the time is parsed, and
            // DateTime.Parse fills in the current date.
            return DateTime.Parse(dtstring + " 23:59:59");
        }

        public static DateTime DateTimeMix(this DateTime dt)
        {
            string dtstring = DateTimeToString(dt, "yyyy-MM-dd");
            return DateTime.Parse(dtstring + " 00:00:00");
        }

        public static string DateTimeToString(this DateTime value)
        {
            // The comparison is on ticks only, so only exactly midnight of 1900-01-01 is blanked,
            // whatever its DateTimeKind.
            if (value == Convert.ToDateTime("1900-01-01"))
                return "";
            return DateTimeToString(value, "yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// DateTime 扩展方法，根据其 格式化参数 返回 日后的字符串表示形式
        /// </summary>
        /// <param name="value">要格式化为字符串的 DateTime</param>
        /// <param name="format">一个 格式化 字符串</param>
        /// <returns></returns> 
        public static string DateTimeToString(this DateTime value, string format = "yyyy-MM-dd HH:mm:ss")
        {
            if (value == Convert.ToDateTime("1900-01-01"))
                return "";
            return value.ToString(format);
        }

        public static string DateTimeToWeekDayString(this DateTime value)
        {
            string[] Day = new[] { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };
            return DateTimeToWeekDayString(value, Day);
        }

        public static string DateTimeToWeekDayString(this DateTime value, string[] Day)
        {
            // The "d" format gives the enum's number, 0 for Sunday through 6 for Saturday, so Day
            // needs seven entries starting with Sunday.
            return Day[Convert.ToInt32(value.DayOfWeek.ToString("d"))].ToString();
        }
    }
}
