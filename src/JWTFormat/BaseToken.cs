/*
 * Signs AuthInfo as an HS256 JWT and decodes tokens back into AuthInfo, checking the signature and
 * the time claims. Decoding first tries the instance key JwtSecretKey and, on any failure, retries
 * with the configured fallback key, so tokens signed with either key are accepted. Encoding always
 * uses JwtSecretKey.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using JWT;
using JWT.Serializers;
using JWT.Algorithms;
using QuasaRio.Utility.Configuration;

namespace QuasaRio.Utility.JWTFormat
{
    public class BaseToken
    {
        /// <summary>
        /// appsettings.json 的 AppSettings:JwtSecretKey 与 AppSettings:JwtFallbackSecretKey，只在首次使用时读一次
        /// </summary>
        private static readonly string SettingsSecretKey = ConfigurationRead.GetAppSettings("AppSettings:JwtSecretKey");
        private static readonly string SettingsFallbackSecretKey = ConfigurationRead.GetAppSettings("AppSettings:JwtFallbackSecretKey");

        /// <summary>
        /// jwt 密钥，默认取自 appsettings.json 的 AppSettings:JwtSecretKey
        /// </summary>
        public string JwtSecretKey = SettingsSecretKey;

        public AuthInfo? DecodeToken(string token)
        {
            try
            {
                // Passing true verifies the signature, and the validator checks the time claims
                // against UTC now. The key bytes come from Encoding.Default, the same encoding
                // EncryptToken uses, so that signatures match.
                var authInfo = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(JsonSerializer.CreateDefault()), new JWT.JwtValidator(new JsonNetSerializer(), new JWT.UtcDateTimeProvider()), new JWT.JwtBase64UrlEncoder(), new JWT.Algorithms.HMACSHA256Algorithm())
                    .DecodeToObject<AuthInfo>(token, System.Text.Encoding.Default.GetBytes(JwtSecretKey), true);
                return authInfo;
            }
            catch (Exception ex)
            {
                try
                {
                    // This retry runs for any exception from the first attempt, including an
                    // expired token or a malformed one.
                    var authInfo = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JWT.JwtValidator(new JsonNetSerializer(), new JWT.UtcDateTimeProvider()), new JWT.JwtBase64UrlEncoder(), new JWT.Algorithms.HMACSHA256Algorithm())
                        .DecodeToObject<AuthInfo>(token, System.Text.Encoding.Default.GetBytes(SettingsFallbackSecretKey), true);
                    return authInfo;
                }
                catch (Exception e)
                {
                    // Null means neither key produced a valid token.
                    return null;
                }
            }
        }

        public string EncryptToken(AuthInfo authInfo)
        {
            return (new JWT.JwtEncoder(new JWT.Algorithms.HMACSHA256Algorithm(), new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()))
                    .Encode(authInfo, System.Text.Encoding.Default.GetBytes(JwtSecretKey));
        }
    }
}
