/*
 * Rewrites the request scheme and client IP from proxy headers, and adds builder extensions that
 * register this and other middleware. UseAgencyForwardedHeaders builds the header-name lists once
 * and passes them into ForwardedHeadersMiddleware. For every request, Invoke checks each incoming
 * header against both lists. It updates the scheme or the remote address before calling the next
 * middleware.
 */
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Logging;

namespace QuasaRio.Utility.Filters
{
    public class ForwardedHeadersMiddleware
    {
        ForwardedHeaderOptions options;
        RequestDelegate next;

        public ForwardedHeadersMiddleware(RequestDelegate _next, ForwardedHeaderOptions _options)
        {
            next = _next;
            options = _options;
        }
        /// <summary>
        /// Header names are compared case-insensitively. Every request header is checked against
        /// both lists independently, so a name present in both lists drives both rewrites.
        /// </summary>
        public async Task Invoke(HttpContext context)
        {
            foreach (var item in context.Request.Headers)
            {
                #region
                if (options.SchemeHeaderName.Exists(p => p.ToLower() == item.Key.ToLower()))
                {
                    try
                    {
                        // The value is lowercased before it is stored. Only an exact "https" sets
                        // IsHttps; any other value leaves IsHttps as it was. If the header has no
                        // value, ToLower throws, the catch absorbs it, and the scheme stays
                        // unchanged.
                        context.Request.Scheme = item.Value.FirstOrDefault().ToLower();
                        if (context.Request.Scheme == "https")
                        {
                            context.Request.IsHttps = true;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                #endregion
                #region
                if (options.RemoteIpAddressHeaderName.Exists(p => p.ToLower() == item.Key.ToLower()))
                {
                    // The logger is resolved from request services each time a matching header is
                    // found and may be null, hence the null-conditional call below.
                    ILogger<ForwardedHeadersMiddleware> logger = (ILogger<ForwardedHeadersMiddleware>)context.RequestServices.GetService(typeof(ILogger<ForwardedHeadersMiddleware>));
                    try
                    {
                        var ipValue = item.Value.FirstOrDefault();
                        ipValue = ipValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().Replace(" ", "")).FirstOrDefault();
                        context.Connection.RemoteIpAddress = IPAddress.Parse(ipValue);
                    }
                    catch (Exception e)
                    {
                        logger?.LogError($"改写ip错误({ item.Value.FirstOrDefault()}>>{item.Value.ToString()}):{e.Message}", e);
                    }
                }
                #endregion
            }
            // Downstream middleware runs only after all headers are processed, so it sees the
            // rewritten scheme and address.
            await next.Invoke(context);
        }
    }
    public static class MessageFormatterServer
    {
        /// <summary>
        /// 参数格式化
        /// </summary>
        /// <param name="applicationBuilder"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseParameterFormatter(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.UseMiddleware<ParameterFormatterMiddleware>();
            return applicationBuilder;
        }
        /// <summary>
        /// 使用异常格式化
        /// </summary>
        /// <param name="applicationBuilder"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseExceptionFormatter(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.UseMiddleware<ExceptionResponseFormatterMiddleware>();
            return applicationBuilder;
        }

        /// <summary>
        /// 使用代理请求统一格式
        /// </summary>
        /// <param name="applicationBuilder"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseAgencyForwardedHeaders(this IApplicationBuilder applicationBuilder, Action<ForwardedHeaderOptions> options = null)
        {
            // Lists start empty so the callback can add header names to them.
            ForwardedHeaderOptions _options = new ForwardedHeaderOptions()
            {
                RemoteIpAddressHeaderName = new List<string>(),
                SchemeHeaderName = new List<string>()
            };
            if (options != null)
            {
                options(_options);
            }
            if (_options == null)
            {
                _options = new ForwardedHeaderOptions()
                {
                    RemoteIpAddressHeaderName = new List<string>(),
                    SchemeHeaderName = new List<string>()
                };
            }
            // Defaults apply only when the caller added no names, so a caller's list replaces the
            // default instead of extending it.
            if (_options.RemoteIpAddressHeaderName.Count == 0)
            {
                _options.RemoteIpAddressHeaderName.Add("X-Forwarded-For");
            }
            if (_options.SchemeHeaderName.Count == 0)
            {
                _options.SchemeHeaderName.Add("X-Forwarded-Proto");
            }
            // This single options instance goes to the middleware constructor and is shared by
            // every request.
            applicationBuilder.UseMiddleware<ForwardedHeadersMiddleware>(_options);
            return applicationBuilder;
        }
        public static IApplicationBuilder UseJsonToModel(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.UseMiddleware<JosnToModelMiddleware>();
            return applicationBuilder;
        }
    }
}
