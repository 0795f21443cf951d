/*
 * Wraps the rest of the request pipeline in a try/catch. When a later component throws, it logs
 * the exception together with a snapshot of the request: path, masked headers, query, form fields
 * and JSON body. It then writes a JSON reply. Business exceptions send their own data, status and
 * message to the client, while any other exception gets a fixed failure message so its details
 * stay in the log. Logging the body depends on buffering being switched on before the next
 * component runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Helpers;

namespace QuasaRio.Utility.Middleware
{
    /// <summary>
    /// 用户异常日志中间件
    /// </summary>
    public class ExceptionHandlerMiddleware
    {
        #region 字段
        /// <summary>
        /// The next component in the pipeline; anything it or later components throw is caught in
        /// Invoke.
        /// </summary>
        private readonly RequestDelegate _next;
        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="next"></param>
        public ExceptionHandlerMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            try
            {
                // Buffering must be enabled before downstream code reads the body, so that
                // GetRequestLog can rewind it to position 0 and read the JSON again after a
                // failure.
                context.Request.EnableBuffering();
                await _next(context);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex);
            }
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        private async Task HandleExceptionAsync(HttpContext context, Exception ex)
        {
            if (ex == null)
                return;
            // The logger is resolved per request from the request's service provider rather than
            // injected through the constructor.
            var logger = context.RequestServices.GetService(typeof(ILogger<ExceptionHandlerMiddleware>)) as ILogger<ExceptionHandlerMiddleware>;
            // The request snapshot is serialized first so the log entry holds it as text next to
            // the exception; the client response is written only after logging.
            var exStr = JsonConvert.SerializeObject(await GetRequestLog(context));
            logger.LogError(ex, exStr);
            await WriteExceptionAsync(context, ex).ConfigureAwait(false);
        }

        /// <summary>
        /// 是否为敏感请求头
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static bool IsSensitiveHeader(string key)
        {
            return string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取请求日志
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private async Task<object> GetRequestLog(HttpContext context)
        {
            object query = null;
            object form = null;
            object bodyData = null;
            var path = context.Request.Path.Value;
            var header = new System.Collections.Generic.Dictionary<string, string>();
            foreach (var item in context.Request.Headers)
            {
                // Uses indexer assignment rather than Add. Sensitive header values are replaced by
                // "***", and a header with several values becomes one comma-separated string.
                header[item.Key] = IsSensitiveHeader(item.Key) ? "***" : item.Value.ToString();
            }
            //queryString
            if (context.Request.Query != null && context.Request.Query.Count > 0)
            {
                var _query = new System.Collections.Generic.Dictionary<string, string>();
                foreach (var item in context.Request.Query)
                {
                    // A repeated query key arrives as one entry whose values StringValues joins
                    // with commas, so Add never sees a duplicate key.
                    _query.Add(item.Key, item.Value.ToString());
                }
                if (_query.Count > 0)
                    query = _query;
            }
            //form
            if (context.Request.ContentType != null
                && (context.Request.ContentType.ToLower().IndexOf("application/x-www-form-urlencoded", StringComparison.Ordinal) != -1
                || context.Request.ContentType.ToLower().IndexOf("multipart/form-data", StringComparison.Ordinal) != -1)
               )
            {
                // Form starts as the raw collection and is replaced by the flat dictionary only
                // when it has at least one field. A form that can't be read (too large or
                // malformed, often the original failure) is logged as null.
                try
                {
                    form = context.Request.Form;
                    var _form = new System.Collections.Generic.Dictionary<string, string>();
                    if (context.Request.Form != null)
                    {
                        foreach (var item in context.Request.Form)
                        {
                            _form.Add(item.Key, item.Value.ToString());
                        }
                    }
                    if (_form.Count > 0)
                        form = _form;
                }
                catch (Exception)
                {
                    form = null;
                }
            }
            //body
            if (context.Request.ContentType != null && context.Request.ContentType.ToLower().IndexOf("application/json", StringComparison.Ordinal) != -1)
            {
                var body = context.Request;
                // Rewound because downstream code has usually already read the body to its end.
                // Rewinding again afterwards leaves the stream at its start for any later reader.
                body.Body.Position = 0;
                bodyData = await new StreamReader(body.Body).ReadToEndAsync();
                body.Body.Position = 0;
            }
            return new
            {
                path,
                header,
                query,
                form,
                bodyData
            };
        }

        /// <summary>
        /// 异常信息输出
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static async Task WriteExceptionAsync(HttpContext context, Exception ex)
        {
            string json = "";

            // 将错误信息输出到前台
            if (ex is BusinessException)
            {
                var bEx = (BusinessException)ex;
                // Business errors return their own ErrData, their status code cast to
                // ResponseStatusEnum, and their message to the client.
                json = JsonConvert.SerializeObject(ReponseHelper.Create(bEx.ErrData, (ResponseStatusEnum)bEx.StatusCode, bEx.Message));
            }
            else
            {
                // 非业务异常的详细信息只记录到日志，不输出到前台
                json = JsonConvert.SerializeObject(ReponseHelper.Create(new System.Collections.Hashtable(), ResponseStatusEnum.操作失败, "操作失败"));
            }
            // The declared UTF-8 charset matches the encoding WriteAsync uses by default for the
            // string.
            context.Response.ContentType = "application/json;charset=utf-8";
            await context.Response.WriteAsync(json).ConfigureAwait(false);
        }
    }
}
