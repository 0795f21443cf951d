/*
 * Extension helpers for strings, dates and objects: lenient parsing that falls back to a default
 * instead of throwing, day bounds and date formatting, XML round-tripping, width-aware truncation
 * and character stripping. The last part turns a car JSON record into a flattened JSON string. It
 * resolves level, series and class ids through caller-supplied delegates, in that order because
 * each later call needs the earlier result. It reads engine size and seat count from the parameter
 * groups through GetCCLevel and GetSeatNumber. CarInfoToJson reads snake_case keys and
 * NewCarInfoToJson reads camelCase keys, but both emit the same property names.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using QuasaRio.Utility.Extensions;

namespace QuasaRio.Utility
{
    /// <summary>
    /// 字符串扩展类
    /// </summary>
    public static class StringHelper
    {
        #region 权限扩展类
        /// <summary>
        /// 生成随机昵称
        /// </summary>
        /// <returns></returns>
        public static string CreateUserName()
        {
            // The result is the literal prefix UU followed by whatever
            // Snowflake.Instance().GetId() returns; nothing here checks it against existing names.
            return "UU" + Snowflake.Instance().GetId();
        }
        #endregion

        #region 时间扩展类
        /// <summary>
        /// 获取当天最大时间
        /// </summary>
        /// <returns></returns>
        public static DateTime DateTimeMax(this DateTime dt)
        {
            // Rebuilds the value at 23:59:59 by formatting the date to text and parsing it back,
            // so the time part of dt is discarded and fractional seconds are zero; a value later
            // in that same final second compares as greater.
            return DateTime.Parse(dt.ToString("yyyy-MM-dd") + " 23:59:59");
        }

        /// <summary>
        /// 获取当天最小时间
        /// </summary>
        /// <returns></returns>
        public static DateTime DateTimeMix(this DateTime dt)
        {
            // Same text round trip as DateTimeMax, giving 00:00:00 at the start of dt's day.
            return DateTime.Parse(dt.ToString("yyyy-MM-dd") + " 00:00:00");
        }
        #endregion

        #region 基础类型扩展

        /// <summary>
        /// 从字符串转换成 int32
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int ToInt32(this string str)
        {
            return str.ToInt32(0);
        }
        /// <summary>
        /// 将字符串转换为32位整数
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="defaultValue">转换失败时返回的默认值</param>
        /// <returns>转换后的32位整数</returns>
        public static int ToInt32(this string str, int defaultValue)
        {
            int rs;
            // TryParse uses the current culture and integer style, so null, empty or non-numeric
            // text, decimal text such as 1.5, and values outside Int32 range all yield
            // defaultValue rather than an exception.
            if (Int32.TryParse(str, out rs))
                return rs;
            return defaultValue;
        }


        /// <summary>
        /// 从字符串转换成 long
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static long ToInt64(this string str)
        {
            return str.ToInt64(0);
        }
        /// <summary>
        /// 将字符串转换为64位整数
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="defaultValue">转换失败时返回的默认值</param>
        /// <returns>转换后的64位整数</returns>
        public static long ToInt64(this string str, long defaultValue)
        {
            long rs;
            // Same lenient rule as ToInt32 over the Int64 range; text like 3000000000 parses here
            // but falls back to defaultValue in ToInt32.
            if (Int64.TryParse(str, out rs))
                return rs;
            return defaultValue;
        }

        /// <summary>
        /// 不变数的四舍五入
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static decimal ToDecimalFor4to5(this object value, decimal defaultValue = 0)
        {
            // Any object is parsed through its ToString text, so a boxed number, a numeric string
            // or null all work. When parsing fails, the supplied defaultValue is what gets
            // rounded, and zero, whether parsed or default, returns 0 directly.
            if (value != null && decimal.TryParse(value.ToSafeString(), out decimal rs))
            {
                defaultValue = rs;
            }

            // Example: 2.345 becomes 2.35 and -2.345 becomes -2.35.
            return defaultValue != 0 ? Math.Round(defaultValue, 2, MidpointRounding.AwayFromZero) : 0;
        }

        /// <summary>
        /// 日期类型到日期字符串转换
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DateTimeToString(this DateTime value)
        {
            // Uses the exact sentinel value compared here as "no date" and renders it as an empty
            // string; the comparison includes the time, so any later time on that day is formatted
            // normally.
            if (value == new DateTime(1900, 01, 01))
            {
                return "";
            }
            return value.DateTimeToString("yyyy-MM-dd HH:mm:ss");

        }

        /// <summary>
        /// 日期类型到日期字符串转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string DateTimeToString(this DateTime value, string format = "yyyy-MM-dd HH:mm:ss")
        {
            return value == new DateTime(1900, 01, 01) ? "" : value.ToString(format);
        }

        /// <summary>
        /// 将日期转换成周
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DateTimeToWeekDayString(this DateTime value)
        {
            string[] Day = new string[] { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };
            return value.DateTimeToWeekDayString(Day);
        }

        /// <summary>
        /// 将日期转换成周
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Day"></param>
        /// <returns></returns>
        public static string DateTimeToWeekDayString(this DateTime value, string[] Day)
        {
            // DayOfWeek formatted with "d" is its number, Sunday 0 through Saturday 6, and that
            // number indexes Day, so the array needs seven entries starting with Sunday; a
            // Wednesday gives "3" and so Day[3].
            return Day[Convert.ToInt32(value.DayOfWeek.ToString("d"))].ToString();
        }


        /// <summary>
        /// 将指定object对象序列化为Xml字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serialObject">待序列化clr对象</param>
        /// <returns></returns>
        public static string XmlSerializer<T>(this T serialObject) where T : class
        {
            // A namespaces set holding only an empty qualified name stops the serializer from
            // writing the default xsi and xsd declarations on the root, and OmitXmlDeclaration
            // drops the XML declaration line, so the text starts with the root element.
            XmlSerializerNamespaces nsMissing = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            // The serializer is built for the runtime type, not T, so an object passed as its base
            // type is written with the derived type's element name and members; a null
            // serialObject throws here.
            Type type = serialObject.GetType();
            XmlSerializer serializer = new XmlSerializer(type);
            XmlWriterSettings xmlSettings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8
            };
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, xmlSettings))
                {
                    serializer.Serialize(xmlWriter, serialObject, nsMissing);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// 将XML字符串反序列化为clr对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml">待序列化对象xml字符串</param>
        /// <returns></returns>
        public static T XmlDeserialize<T>(this string xml) where T : class
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Here the serializer uses typeof(T), so the root element must match what T
                // serializes to; malformed XML or a different root makes Deserialize throw
                // InvalidOperationException.
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(reader); //反序列化为应用程序要求的一个对象实例
            }
        }

        /// <summary>
        /// 安全类型转换
        /// </summary>
        /// <param name="value">要转换的对象</param>
        /// <param name="defaultValue">转换失败时返回的默认值</param>
        /// <returns>转换后的字符串</returns>
        public static string ToSafeString(this object value, string defaultValue = "")
        {
            if (value != null)
            {
                // Only a null value falls back to defaultValue; an object whose ToString returns
                // null passes that null through.
                defaultValue = value.ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// 从字符串转换成 decimal
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static decimal ToDecimal(this string str)
        {
            return str.ToDecimal(0);
        }

        /// <summary>
        /// 将字符串转换为decimal
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="defaultValue">转换失败时返回的默认值</param>
        /// <returns>转换后的decimal</returns>
        public static decimal ToDecimal(this string str, decimal defaultValue)
        {
            decimal rs;
            if (Decimal.TryParse(str, out rs))
                return rs;
            return defaultValue;
        }

        /// <summary>
        /// 从字符串转换成 DateTime
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static  DateTime ToDateTime(this string str)
        {
            // The fallback is DateTime.Now read at call time, so unparsable text yields the
            // current local time and two failed calls return different values.
            return str.ToDateTime(DateTime.Now);
        }

        /// <summary>
        /// 从字符串转换成 DateTime
        /// </summary>
        /// <param name="str"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string str, DateTime defaultValue)
        {
            DateTime rs;
            // Parsing follows the current culture, so the same text can parse differently under
            // other date settings.
            if (DateTime.TryParse(str, out rs))
                return rs;
            return defaultValue;
        }
        #endregion

        #region 字符串截取类

        /// <summary>
        /// 字符串截取方法
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <param name="length">指定长度</param>
        /// <returns>返回处理后的字符串</returns>
        public static string SubString(this string str, int length)
        {
            // Length is counted in UTF-16 chars, not bytes. Shorter strings come back unchanged,
            // and a null str throws NullReferenceException.
            if (str.Length > length)
            {
                return str.Substring(0, length);
            }
            return str;
        }

        /// <summary>
        /// 按字节长度截取字符串
        /// </summary>
        /// <param name="str">待截取的字符串</param>
        /// <param name="length">要截取的长度</param>
        /// <param name="postfix">截取后被截取的字符串的替换字符串</param>
        public static string StrCut(this string str, int length, string postfix)
        {
            int ss = 0;
            StringBuilder om = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // Width rule: a char that Encoding.Default encodes in more than one byte counts 2,
                // otherwise 1. Encoding.Default depends on the runtime (the system ANSI code page
                // on .NET Framework, UTF-8 on .NET Core), and a CJK character counts 2 under
                // either. With length 5, "中文ab" keeps "中文a", which totals 5.
                if (System.Text.Encoding.Default.GetBytes(str.Substring(i, 1)).Length > 1)
                    ss += 2;
                else
                    ss += 1;
                // The loop stops when the running count passes length, so the kept text is at most
                // length. With length 5, "abcdef" gives "abcde" plus postfix.
                if (ss > length)
                    break;
                om.Append(str[i]);
            }
            string result = om.ToString();
            if (result == str)
                return result;
            // The postfix is added only when something was cut; a string that fits, including an
            // empty one, comes back as it is.
            return result + postfix;
        }

        /// <summary>
        /// 按字节长度截取字符串
        /// </summary>
        /// <param name="ostr">待截取的字符串</param>
        /// <param name="length">要截取的长度</param>
        /// <param name="postfix">截取后被截取的字符串的替换字符串</param>
        public static string StrCut(this object ostr, int length, string postfix)
        {
            // Same as the string overload once ostr is turned into text; a null ostr becomes an
            // empty string and so returns empty with no postfix.
            string str = "";
            if (ostr != null) str = ostr.ToString();
            int ss = 0;
            StringBuilder om = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (System.Text.Encoding.Default.GetBytes(str.Substring(i, 1)).Length > 1)
                    ss += 2;
                else
                    ss += 1;
                if (ss > length)
                    break;
                om.Append(str[i]);
            }
            string result = om.ToString();
            if (result == str)
                return result;
            return result + postfix;
        }

        /// <summary>
        /// 计算字符串的字节长度
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static int StrLength(string str)
        {
            // Total width under StrCut's one-or-two rule, without stopping early; "中文ab" measures
            // 6.
            int ss = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (System.Text.Encoding.Default.GetBytes(str.Substring(i, 1)).Length > 1)
                    ss += 2;
                else
                    ss += 1;
            }
            return ss;
        }

        /// <summary>
        /// 去除引号、横线、井号、逗号和竖线
        /// </summary>
        public static string StringClear(this string inputString)
        {
            if (inputString == null)
                return "";
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            if (inputString != string.Empty)
            {
                // Input is trimmed and lowercased with the current culture before the five
                // characters are dropped, so "  A-B#c " becomes "abc"; null becomes an empty
                // string rather than an exception.
                inputString = inputString.Trim().ToLower();
                for (int i = 0; i < inputString.Length; i++)
                {
                    switch (inputString[i])
                    {
                        case '\"':
                            output.Append("");
                            break;
                        case '-':
                            output.Append("");
                            break;
                        case '#':
                            output.Append("");
                            break;
                        case ',':
                            output.Append("");
                            break;
                        case '|':
                            output.Append("");
                            break;
                        default:
                            output.Append(inputString[i]);
                            break;
                    }
                }
                output = output.Replace(@"""", "");
                output = output.Replace(@"-", "");
                output = output.Replace(@"#", "");
                output = output.Replace(@",", "");
                output = output.Replace(@"|", "");
            }
            return output.ToString();
        }
        #endregion
        #region 字符串转换

        /// <summary>
        /// 将车型数据爬虫结果、车系数据爬虫结果、车型参数数据爬虫结果转换成匹配格式的Json数据
        /// </summary>
        public static string CarInfoToJson(this string carInfoString, Func<string, string, int> level, Func<string, string, string, string, string, string, string, int, int> series, Func<string, int, int> carClass)
        {
            // JToken.Parse throws on malformed JSON text.
            var data = JToken.Parse(carInfoString);

            // level receives the level name and white logo and returns carLevel, which must exist
            // before series runs because it is the last argument; series then returns seriesId,
            // which carClass needs.
            var carLevel = level(data.Value<string>("serial_level_name"),
                data.Value<string>("serial_white_logo"));
            var seriesId = series(data.Value<string>("serial_zh_name"),
                data.Value<string>("serial_white_logo"), data.Value<string>("brand_zh_name"),
                data.Value<string>("brand_logo_url"),
                data.Value<string>("corp_zh_name"), data.Value<string>("corp_logo_url"),
                data.Value<string>("serial_guide_price_range"), carLevel);

            int carYear = 0;
            try
            {
                // The year is read as int inside a try, so a missing or non-numeric year leaves
                // carYear at 0 instead of aborting the conversion; classId below still receives
                // the raw car_year text.
                carYear = data.Value<int>("car_year");
            }
            catch (Exception )
            {
            }
            // carGuidePrice is car_guide_price times 10000, so 12.58 becomes 125800. car_info must
            // be present, with an item array in every group, or Select throws. Each image gallery
            // becomes null rather than "[]" when its section or img_list is missing, because the
            // null-conditional chain also skips ToJsonString.
            return new
            {
                carId = data.Value<string>("car_id"),
                carGuidePrice = data.Value<decimal>("car_guide_price")*10000,
                carName = data.Value<string>("car_name"),
                carInfo = data.Value<JArray>("car_info").Select(p => new
                {
                    name = p.Value<string>("name"),
                    item = p.Value<JArray>("item").Select(x => new
                    {
                        name = x.Value<string>("name"),
                        value = x.Value<string>("value")
                    })
                }).ToJsonString("[]"),
                serialLogo = new[]
                {
                    data.Value<string>("serial_white_logo")
                }.ToJsonString("[]"),
                waiguan = data.Value<JToken>("waiguan")?.Value<JArray>("img_list")?.Select(p => new
                {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                zuoyi = data.Value<JToken>("zuoyi")?.Value<JArray>("img_list")?.Select(p => new
                {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                xijie = data.Value<JToken>("xijie")?.Value<JArray>("img_list")?.Select(p => new
                {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                yinqingdipan = data.Value<JToken>("yinqingdipan")?.Value<JArray>("img_list")?.Select(p => new
                {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                neishi = data.Value<JToken>("neishi")?.Value<JArray>("img_list")?.Select(p => new
                {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                tushuo = data.Value<JToken>("tushuo")?.Value<JArray>("img_list")?.Select(p => new {
                    name = "",
                    item = p.Value<string>("img_url")
                }).ToJsonString("[]"),
                carLevel,
                seriesId,
                carYear,
                classId = carClass(data.Value<string>("car_year"), seriesId),
                ccLevel = GetCCLevel(data.Value<JArray>("car_info")),
                seatNumber = GetSeatNumber(data.Value<JArray>("car_info")),
                new_energy_car_tag = data.Value<int>("car_new_engine_is_xinnengyuan")
            }.ToJsonString("{}");
        }
        private static int GetCCLevel(JArray jArray)
        {
            // Looks only in the first group named 基本信息 and its first item named 发动机; if either is
            // missing, value is null and the method returns 0.
            var value = jArray.Where(p => p.Value<string>("name") == "基本信息")
                            .FirstOrDefault()?.Value<JArray>("item")?.Where(p => p.Value<string>("name") == "发动机")
                            ?.FirstOrDefault()?.Value<string>("value");

            if (!string.IsNullOrEmpty(value))
            {
                value = value.ToUpper();
                // The engine text is uppercased, the first run shaped like "1.5L" is taken and
                // every L is removed; "1.5L 113马力 L4" yields 1.5, returned as 1500. With no match,
                // Value is empty, TryParse fails, cc stays 0 and the result is 0.
                decimal.TryParse((Regex.Match(value, @"\w+.?\w+(L)")?.Value ?? "").Replace("L", ""), out decimal cc);
                return (int)(cc * 1000);
            }
            return 0;
        }

        private static int GetSeatNumber(JArray jArray)
        {
            // Same lookup as GetCCLevel, but for the item named 车身级别.
            var value = jArray.Where(p => p.Value<string>("name") == "基本信息")
                        .FirstOrDefault()?.Value<JArray>("item")?.Where(p => p.Value<string>("name") == "车身级别")
                        ?.FirstOrDefault()?.Value<string>("value");

            if (!string.IsNullOrEmpty(value))
            {
                // Takes the first run of digits followed directly by 座; "5门5座两厢车" skips the 5
                // before 门 and yields 5. With no match, seat stays 0.
                int.TryParse((Regex.Match(value, @"\d+(座)")?.Value ?? "").Replace("座", ""), out int seat);
                return seat;
            }
            return 0;
        }


        /// <summary>
        /// 将车型数据爬虫结果、车系数据爬虫结果、车型参数数据爬虫结果转换成匹配格式的Json数据
        /// </summary>
        public static string NewCarInfoToJson(this string carInfoString, Func<string, string, int> level, Func<string, string, string, string, string, string, string, int, int> series, Func<string, int, int> carClass)
        {
            var data = JToken.Parse(carInfoString);

            // The level name falls back to serialAutoTypeName when serialLevelName is missing or
            // empty, so level may receive either field.
            var levelName = data.Value<string>("serialLevelName");
            if (string.IsNullOrEmpty(levelName))
            {
                levelName = data.Value<string>("serialAutoTypeName");
            }

            var carLevel = level(levelName, data.Value<string>("serialWhiteLogo"));
            var seriesId = series(data.Value<string>("serialZhName"), data.Value<string>("serialWhiteLogo"), data.Value<string>("brandZhName"), data.Value<string>("brandLogoUrl"),
                data.Value<string>("corpZhName"), data.Value<string>("corpLogoUrl"), data.Value<string>("serialGuidePriceRange"), carLevel);

            int carYear = 0;
            try
            {
                carYear = data.Value<int>("carYear");
            }
            catch (Exception )
            {
            }

            // The output has the same shape as CarInfoToJson, so consumers see the same
            // properties. Here the parameter groups come from car_data, and a group without item
            // serializes item as null instead of throwing. All six image galleries are fixed as
            // "[]" whatever the input holds.
            return new
            {
                carId = data.Value<string>("carId"),
                carGuidePrice = data.Value<decimal>("carGuidePrice") * 10000,
                carName = data.Value<string>("carName"),
                carInfo = data.Value<JArray>("car_data").Select(p => new
                {
                    name = p.Value<string>("name"),
                    item = p.Value<JArray>("item")?.Select(x => new
                    {
                        name = x.Value<string>("name"),
                        value = x.Value<string>("value")
                    })
                }).ToJsonString("[]"),
                serialLogo = new[]
                {
                    data.Value<string>("serialWhiteLogo")
                }.ToJsonString("[]"),
                waiguan = "[]",
                zuoyi = "[]",
                xijie = "[]",
                yinqingdipan = "[]",
                neishi = "[]",
                tushuo = "[]",
                carLevel,
                seriesId,
                carYear,
                classId = carClass(data.Value<string>("carYear"), seriesId),
                ccLevel = GetCCLevel(data.Value<JArray>("car_data")),
                seatNumber = GetSeatNumber(data.Value<JArray>("car_data")),
                new_energy_car_tag = data.Value<int>("carNewEngineIsXinNengYuan")
            }.ToJsonString("{}");
        }
        #endregion
    }
}
