/*
 * Detects requests sent by XMLHttpRequest-style clients from the X-Requested-With header.
 */
using Microsoft.AspNetCore.Http;

namespace QuasaRio.Utility.Extensions
{
    public static class HttpRequestExtention
    {
        public static bool IsAjaxRequest(this HttpRequest req)
        {
            var isAjaxRequest = false;
            if (req.Headers.ContainsKey("x-requested-with"))//判断是Ajax请求  
            {
                // The header name lookup ignores case, but the value must be exactly
                // "XMLHttpRequest".
                isAjaxRequest = req.Headers["x-requested-with"] == "XMLHttpRequest";
            } return isAjaxRequest;
        }
    }
}
