using System.Collections.Generic;

namespace QuasaRio.Utility.Filters
{
    /// <summary>
    /// nginx配置自定义Header
    /// </summary>
    /// <example>
    /// proxy_set_header Host $host;
    /// proxy_set_header Upgrade-Insecure-Requests 1;
    /// proxy_set_header X-Scheme-Origin $scheme; 
    /// proxy_set_header X-Real-IP $remote_addr; 
    /// </example>
    public class ForwardedHeaderOptions
    {
        /// <summary>
        /// 自定义Https的Header
        /// </summary>
		public List<string> SchemeHeaderName { get; set; }

        /// <summary>
        /// 自定义IP的Header
        /// </summary>
		public List<string> RemoteIpAddressHeaderName { get; set; }
    }


}
