/*
 * Holds the scheme name "Bearer" so the header authentication code shares one constant.
 */
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    /// <summary>
    /// Authentication 默认值
    /// </summary>
    public static class HeaderAuthenticationDefaults
    {
        public const string AuthenticationSchema = "Bearer";
    }
}
