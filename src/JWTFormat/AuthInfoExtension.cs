/*
 * Builds the cache key for an AuthInfo and issues a token whose cache entry lives until the
 * AuthInfo's expiry.
 */
using System;
using System.Security.Claims;
using QuasaRio.Utility.Extensions;

namespace QuasaRio.Utility.JWTFormat
{
    public static class AuthInfoExtension
    {

        public static string CreateToken(this AuthInfo? authInfo, Action<string, string, double> setAction)
        {
            var k = GetKey(authInfo);

            var token = new BaseToken().EncryptToken(authInfo);

            // The lifetime is the seconds left until ExpireDate; for example, an expiry two hours
            // ahead gives 7200.
            setAction.Invoke(k, token, (authInfo.ExpireDate - DateTime.Now).TotalSeconds);
            return token;
        }

        public static string GetKey(AuthInfo? authinfo)
        {
            if (authinfo == null) return "";
            string SourceKey = string.IsNullOrEmpty(authinfo?.SourceKey) ? ((TokenEnum)authinfo.Source).PrefixStr() : authinfo.SourceKey;
            // An empty SourceKey falls back to the Source enum's prefix. For example, SourceKey
            // web, UserID 7 and APPID a1 give web_7_a1, while an empty APPID gives web_7.
            return $"{SourceKey}_{authinfo.UserID}{(string.IsNullOrEmpty(authinfo.APPID) ? "" : "_" + authinfo.APPID)}";
        }

    }
}
