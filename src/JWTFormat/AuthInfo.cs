/*
 * Carries the user fields that are encrypted into a token and also stored as the cache value;
 * Source, SourceKey, UserID and APPID form the cache key.
 */
using System;

namespace QuasaRio.Utility.JWTFormat
{
    public class AuthInfo
    {
        /// <summary>
        /// 传入传出记得赋值
        /// </summary>
        public int UserID { get; set; }

        public int UserRole { get; set; }

        /// <summary>
        /// Sets the cache lifetime in CreateToken and drives the renewal check in
        /// TokenSingleVerify.
        /// </summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// TokenSource值,从哪个流程传入的--获取时作为缓存的KEY前缀使用
        /// </summary>
        public int Source { get; set; }

        /// <summary>
        /// 获取时作为缓存的KEY
        /// </summary>
        public string? SourceKey { get; set; }

        /// <summary>
        /// 不同Token来源APPID区分，重复登陆剔除使用。作为缓存时KEY的后缀！
        /// </summary>
        public string? APPID { get; set; }

    }


}
