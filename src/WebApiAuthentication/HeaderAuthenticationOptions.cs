using Microsoft.AspNetCore.Authentication;

namespace QuasaRio.Utility.WebApiAuthentication
{
    /// <summary>
    /// webapi的Header授权
    /// </summary>
    public class HeaderAuthenticationOptions : AuthenticationSchemeOptions
    {
        /// <summary>
        /// Name of the request header that carries the bare JWT.
        /// </summary>
        public string HeaderTokenKey { set; get; }
    }
}
