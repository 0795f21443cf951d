/*
 * Converts IPv4 addresses between dotted text and a single number in base 256, with the first part
 * most significant.
 */
using System;

namespace QuasaRio.Utility.Helpers
{
    public static class IPHelper
    {
        /// <summary>
        /// 整形转为ip字符串
        /// </summary>
        /// <param name="ipLong">Ip整形值</param>
        /// <returns></returns>
        public static string NumToIp(long ipLong)//只适用于ipv4

        {

            long num1 = ipLong / 256 / 256 / 256;
            long num2 = ipLong % (256 * 256 * 256) / (256 * 256);
            long num3 = (ipLong % (256 * 256 * 256)) % (256 * 256) / 256;

            long num4 = ipLong % (256 * 256 * 256) % (256 * 256) % 256;
            return num1.ToString() + "." + num2.ToString() + "." + num3.ToString() + "." + num4.ToString();
        }

        /// <summary>
        /// ip字符串转为整形
        /// </summary>
        /// <param name="ip">Ip变量</param>
        /// <returns></returns>
        public static long IpToNum(string ip)//只适用于ipv4

        {

            string[] parts = ip.Split('.');

            return long.Parse(parts[3]) + long.Parse(parts[2]) * 256 + long.Parse(parts[1]) * 256 * 256 + long.Parse(parts[0]) * 256 * 256 * 256;
        }




    }
}
