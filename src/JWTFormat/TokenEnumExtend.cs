/*
 * Reads the Prefix attribute on a TokenEnum member, which gives each token kind its cache-key
 * prefix string.
 */
using System;
using System.ComponentModel;

namespace QuasaRio.Utility.JWTFormat
{
    /// <summary>
    /// 缓存前缀自定义特性
    /// </summary>
    internal class PrefixAttribute : Attribute
    {
        public string PrefixStr { get; set; }

        public PrefixAttribute(string name)
        {
            PrefixStr = name;
        }
    }

    /// <summary>
    /// 枚举扩展-缓存值
    /// </summary>
    public static class TokenEnumExtend
    {
        /// <summary>
        /// 获取枚举值特性描述
        /// </summary>
        /// <param name="enumName">枚举名称</param>
        /// <returns>枚举值特性描述</returns>
        public static string PrefixStr(this TokenEnum enumName)
        {
            // An empty string is returned when the member has no Prefix attribute or the value is
            // not a defined member.
            string Description = string.Empty;
            //通过反射获取枚举字段
            PrefixAttribute[] attributes = (PrefixAttribute[])enumName.GetType().GetField(enumName.ToString())?.GetCustomAttributes(typeof(PrefixAttribute), true);
            //判断是否含有特性（未定义的枚举值没有字段，返回空）
            if (attributes?.Length > 0)
            {
                // Only the first attribute is used if several are found.
                Description = attributes[0].PrefixStr;
            }
            return Description;
        }
    }

}
