/*
 * Catches any exception thrown further down the ASP.NET Core pipeline, writes a JSON error
 * response for it and logs the request that caused it. A BusinessException supplies its own status
 * code and response payload; any other exception becomes a 500 whose body holds the exception's
 * Data and Message. Invoke turns on request buffering before calling the next delegate, so that
 * HandleException can later rewind the body and read it again for the log entry.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Builder;
using System;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;

namespace QuasaRio.Utility.Filters
{
    /// <summary>
    /// 业务异常
    /// </summary>
    public class BusinessException : Exception
    {

        /// <summary>
        /// 自定义状态码
        /// </summary>

        public int StatusCode { get; set; }

        /// <summary>
        /// 其他异常信息
        /// </summary>
        public object ErrData { get; set; }

        /// <summary>
        ///  业务异常处理
        /// </summary>
        /// <param name="message"></param>
        /// <param name="statusCode"></param>
        /// <returns></returns>
		public BusinessException(string message, int statusCode = StatusCodes.Status400BadRequest) : base(message)
        {
            // The message is wrapped as a msg property, so the JSON body carries a msg field just
            // as the generic 500 response does.
            this.ErrData = new { msg = message };
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// 业务异常处理
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errData"></param>
        /// <param name="statusCode"></param>
        public BusinessException(string message, object errData, int statusCode = StatusCodes.Status400BadRequest) : base(message)
        {
            // The caller's payload is nested next to the message, e.g. ("bad", new { id = 3 })
            // serializes as {"errData":{"id":3},"msg":"bad"}.
            this.ErrData = new
            {
                errData,
                msg = message
            };
            this.StatusCode = statusCode;
        }

    }

    /// <summary>
    /// 统一异常处理配置
    /// </summary>
    public class ExceptionFormatterOptions
    {
        /// <summary>
        /// 是否启用统一异常处理
        /// </summary>
        public bool InterceptException { get; set; }

    }


    /// <summary>
    /// 统一异常处理和日志记录
    /// </summary>
    public class ExceptionResponseFormatterMiddleware
    {
        /// <summary>
        /// The rest of the pipeline, called once for each request in Invoke.
        /// </summary>
        private readonly RequestDelegate next;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_next"></param>
        public ExceptionResponseFormatterMiddleware(RequestDelegate _next)
        {
            next = _next;
        }

        /// <summary>
        /// 统一记录错误日志
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {

            // Buffering must be enabled before downstream code reads the body; otherwise the
            // stream is not seekable and the rewind in HandleException fails.
            try
            {
                //读取Body内容
                context.Request.EnableBuffering();
                await next(context);
            }
            catch (Exception ex)
            {
                // Only one level is unwrapped: a BusinessException wrapped once keeps its status
                // code, but one wrapped twice is handled as a generic 500.
                if (ex.InnerException != null)
                {
                    await HandleException(context, ex.InnerException);
                }
                else
                {
                    await HandleException(context, ex);
                }

            }

        }
        /// <summary>
        /// 统一错误输出和记录
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        private async Task HandleException(HttpContext context, Exception ex)
        {
            // Defaults for any exception: status 500 and a body built from ex.Data, an IDictionary
            // that is often empty, plus the message.
            int StatusCode = StatusCodes.Status500InternalServerError;
            string msg = ex.Message;
            object data = ex.Data;
            var result = JsonConvert.SerializeObject(new { errData = data, msg });

            // A BusinessException replaces both the status code and the whole body with its
            // ErrData.
            if (ex is BusinessException)
            {
                var b = (BusinessException)ex;
                StatusCode = b.StatusCode;
                msg = ex.Message;

                result = JsonConvert.SerializeObject(b.ErrData);
            }
            //写入返回的JSON
            context.Response.Clear();
            // Clearing first drops any headers or body already buffered by downstream code; Clear
            // throws if the response has already started.
            context.Response.StatusCode = StatusCode;
            context.Response.ContentType = "application/json;charset=utf-8";
            await context.Response.WriteAsync(result);

            //处理日志的内容
            #region 处理日志记录
            string FormString = null, QueryString = null, BodyString = null;

            // Form requests are logged field by field, and all other requests are logged as the
            // raw body text.
            if (context.Request.HasFormContentType)
            {
                try
                {
                    List<string> From = new List<string>();
                    if (context.Request.Form != null)
                    {
                        foreach (var header in context.Request.Form)
                        {
                            // A field with several values is rendered by StringValues as a
                            // comma-joined list, e.g. a=1,2.
                            From.Add(string.Format("{0}={1}", header.Key, header.Value));
                        }
                    }
                    // A failure while reading the form leaves FormString null rather than stopping
                    // the handler.
                    FormString = string.Join("&", From);
                }
                catch (Exception)
                {
                    FormString = null;
                }

            }
            else
            {
                try
                {
                    // The body is rewound because downstream code may have consumed it, read
                    // synchronously as UTF-8, and then rewound again.
                    context.Request.Body.Position = 0;
                    BodyString = new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync().Result ?? "";
                    context.Request.EnableBuffering();
                    context.Request.Body.Position = 0;
                }
                catch (Exception)
                {
                    BodyString = string.Empty;
                }
            }



            try
            {
                List<string> From = new List<string>();
                if (context.Request.Query != null)
                {
                    foreach (var header in context.Request.Query)
                    {
                        // Query parameters are always logged, whatever the content type.
                        From.Add(string.Format("{0}={1}", header.Key, header.Value));
                    }
                }
                QueryString = string.Join("&", From);
            }
            catch (Exception)
            {
                QueryString = null;
            }

            // Authorization and Cookie headers are left out of the log, matched
            // case-insensitively.
            var LogHeaders = context.Request.Headers
                .Where(h => !string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase) && !string.Equals(h.Key, "Cookie", StringComparison.OrdinalIgnoreCase))
                .ToDictionary(h => h.Key, h => h.Value);

            // One JSON entry combines the status, the request parts, the response body and the
            // message.
            string LogInfo = JsonConvert.SerializeObject(new { StatusCode, Request = new { Form = FormString, Query = QueryString, Body = BodyString, Method = context.Request.Method, Path = context.Request.Path.Value, Header = LogHeaders }, Result = result, msg });
            #endregion
            //记录日志
            context.RequestServices.GetService<ILogger<ExceptionResponseFormatterMiddleware>>().LogError(ex, LogInfo);

        }

    }
}
