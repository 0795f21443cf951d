using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRio.Utility.Extensions
{
    /// <summary>
    /// Json扩展
    /// </summary>
    public static class JsonExtension
    {
        /// <summary>
        /// 对象序列化为Json字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultValue">对象为null时返回的字符串</param>
        /// <returns></returns>
        public static string ToJsonString(this object obj, string defaultValue = "")
        {
            return obj == null ? defaultValue : JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Json字符串反序列化为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T ParseToJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 添加属性
        /// </summary>
        /// <param name="token"></param>
        /// <param name="name">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns></returns>
        public static JToken AddProperty(this JToken token, string name, object value)
        {
            ((JObject)token).Add(name, value == null ? null : JToken.FromObject(value));
            return token;
        }
    }
}
