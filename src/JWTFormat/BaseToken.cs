using Newtonsoft.Json;
using System;
using System.Text;
using JWT;
using JWT.Serializers;
using JWT.Algorithms;

namespace QuasaRio.Utility.JWTFormat
{
    public class BaseToken
    {
        /// <summary>
        /// jwt 密钥
        /// </summary>
        public string JwtSecretKey = "<jwt-secret-key>";

        /// <summary>
        /// Verifies with the main key first, then with the fallback key, so tokens signed with
        /// either decode. If both fail, the result is null.
        /// </summary>
        public AuthInfo? DecodeToken(string token)
        {
            try
            {
                var json = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(JsonSerializer.CreateDefault()), new JWT.JwtValidator(new JsonNetSerializer(), new JWT.UtcDateTimeProvider()), new JWT.JwtBase64UrlEncoder(), new JWT.Algorithms.HMACSHA256Algorithm())
                    .DecodeToObject<AuthInfo>(token, System.Text.Encoding.Default.GetBytes(JwtSecretKey), true);
                return json as AuthInfo;
            }
            catch (Exception ex)
            {
                try
                {
                    var json = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JWT.JwtValidator(new JsonNetSerializer(), new JWT.UtcDateTimeProvider()), new JWT.JwtBase64UrlEncoder(), new JWT.Algorithms.HMACSHA256Algorithm())
                        .DecodeToObject<AuthInfo>(token, System.Text.Encoding.Default.GetBytes("<jwt-fallback-secret-key>"), true);
                    return json as AuthInfo;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Signs with HS256 and the main key only. The fallback key is used only for decoding.
        /// </summary>
        public string EncryptToken(AuthInfo authInfo)
        {
            return (new JWT.JwtEncoder(new JWT.Algorithms.HMACSHA256Algorithm(), new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()))
                    .Encode(authInfo, System.Text.Encoding.Default.GetBytes(JwtSecretKey));
        }
    }
}
