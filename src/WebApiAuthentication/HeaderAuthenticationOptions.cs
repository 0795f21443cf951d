using Microsoft.AspNetCore.Authentication;

namespace QuasaRio.Utility.WebApiAuthentication
{
    /// <summary>
    /// webapi的Header授权
    /// </summary>
    public class HeaderAuthenticationOptions : AuthenticationSchemeOptions
    {
        /// <summary>
        /// 存放token的Header名，默认 token
        /// </summary>
        public string HeaderTokenKey { set; get; } = "token";
    }
}
