/*
 * Splits the month containing a date into Monday-to-Sunday weeks, each with its week number, its
 * first day at 00:00:00 and its last day at 23:59:59.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRio.Utility.Extensions
{
    public static class DateExtension
    {
        public static List<DateTimeSection> GetMonthWeekList(this DateTime dateTime)
        {
            List<DateTimeSection> data = new List<DateTimeSection>();
            DateTime sDate = Convert.ToDateTime(dateTime.ToString("yyyy-MM-01 00:00:00"));
            // eDate is the month's last day at 23:59:59, so the loop also visits the last day at
            // midnight.
            DateTime eDate = sDate.AddDays(1 - sDate.Day).Date.AddMonths(1).AddSeconds(-1);
            while (sDate < eDate)
            {
                var week = getWeekNumInMonth(sDate);
                // Days come in order, so a week's first day creates its section and later days
                // only move StopTime forward.
                var check = data.FirstOrDefault(p => p.Week == week);
                if (check == null)
                {
                    data.Add(new DateTimeSection()
                    {
                        Week = week,
                        StartTime = sDate,
                        StopTime = Convert.ToDateTime(sDate.ToString("yyyy-MM-dd 23:59:59")),
                    });
                }
                else
                {
                    check.StopTime = Convert.ToDateTime(sDate.ToString("yyyy-MM-dd 23:59:59"));
                }
                sDate = sDate.AddDays(1);
            }
            return data;
        }
        /// <summary>
        /// 計算當前日期在本月第幾週
        /// </summary>
        /// <param name="daytime"></param>
        /// <returns></returns>
        static int getWeekNumInMonth(DateTime daytime)
        {
            int dayInMonth = daytime.Day;
            //本月第一天是星期幾 0-6
            int firstDay = (int)daytime.AddDays(1 - daytime.Day).DayOfWeek;
            //本月第一天是 周幾
            int weekOfFirstDay = (firstDay == 0) ? 7 : firstDay;
            //本月第一個周日  1-7
            int firstSunDay = 7 - (weekOfFirstDay - 1);
            //當前日期和第一個周日之間相差週數
            int diffday = dayInMonth - firstSunDay;

            diffday = diffday > 0 ? diffday : 1;

            // Days up to the first Sunday are week 1. If a month starts on Wednesday, its first
            // Sunday is the 5th. The 6th gives diffday 1, so 0 + 1 + 1 = week 2. The 12th gives
            // diffday 7, which also counts as 0 + 1 + 1 = week 2.
            return (diffday % 7 == 0 ? diffday / 7 - 1 : diffday / 7) + 1 + (dayInMonth > firstSunDay ? 1 : 0);
        }
    }
}
