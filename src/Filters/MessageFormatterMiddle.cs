/*
 * Wraps each HTTP request. It logs the caller and request line, turns JSON request bodies into
 * form fields, and buffers the response. Any error response or thrown exception is replaced with a
 * JSON envelope built by ReponseHelper.Create. Invoke swaps Response.Body for a MemoryStream
 * before calling the rest of the pipeline, then restores the original stream before writing, so
 * downstream output is inspected before the client sees it. Afterwards an optional log type,
 * resolved from request services, receives the request, status, content and exception through its
 * WriteLogs method.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using QuasaRio.Utility.Helpers;

namespace QuasaRio.Utility.Filters
{
    public class MessageFormatterMiddle
    {
        private readonly RequestDelegate _next;
        /// <summary>
        /// Looked up by name on the logs type and invoked by reflection with four arguments:
        /// request, status code, content and exception. It stays null when no type is given.
        /// </summary>
        private readonly MethodInfo methodInfo;
        /// <summary>
        /// Resolved from request services on each logged request, so the instance's lifetime
        /// follows its container registration.
        /// </summary>
        private readonly Type _logs;
        private readonly MessageFormatterOptions messageFormatterOptions;
        public MessageFormatterMiddle(
            RequestDelegate next,
            Type logs = null,
            MessageFormatterOptions _messageFormatterOptions = null
            )
        {
            _next = next;
            _logs = logs;
            // Without options, successful requests are not logged and InterceptException stays
            // false, so error status codes reach the client unchanged.
            messageFormatterOptions = _messageFormatterOptions ?? new MessageFormatterOptions
            {
                WriteNormalTake = false
            };
            if (logs != null)
            {
                methodInfo = logs.GetMethod("WriteLogs");
            }

        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                // Any failure here, such as no logger being registered, is swallowed so that
                // logging never blocks the request.
                var logger = context.RequestServices.GetService(typeof(ILogger<MessageFormatterMiddle>)) as ILogger<MessageFormatterMiddle>;
                logger.LogInformation(context.Connection.RemoteIpAddress?.ToString() + ">>" + context.Request.Method + ":" + context.Request.Scheme + "://" + context.Request.Host.ToString() + context.Request.Path);
            }
            catch (Exception) { }

            // Buffering lets the body be read here and read again by downstream code.
            context.Request.EnableBuffering();
            // This is a substring match on the lowercased type, so "application/json;
            // charset=utf-8" also qualifies.
            if (context.Request.ContentType != null && context.Request.ContentType.ToLower().IndexOf("application/json") != -1)
            {
                try
                {
                    using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                    {
                        string json = reader.ReadToEndAsync().Result ?? "";
                        // The body is replaced with a copy before parsing. Downstream readers
                        // therefore still get the raw JSON when parsing fails, and in that case
                        // the content type is left unchanged.
                        var jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(json));
                        context.Request.Body = jsonStream;
                        // For example, {"a":{"b":1},"c":[2]} gives the form keys a[b]=1 and
                        // c[0]=2, so form-bound models can read a JSON body.
                        var formValues = JosnToForm(JToken.Parse(json));
                        var formHttp = new Dictionary<string, Microsoft.Extensions.Primitives.StringValues>();
                        foreach (var row in formValues)
                        {
                            // Null JSON values become null StringValues, and booleans become
                            // "True" or "False" through ToString.
                            formHttp.Add(row.Key, new Microsoft.Extensions.Primitives.StringValues(row.Value?.ToString()));
                        }
                        var form = new Microsoft.AspNetCore.Http.FormCollection(formHttp);
                        context.Request.ContentType = "application/x-www-form-urlencoded";
                        context.Request.Form = form;
                    }
                }
                catch (Exception) { }
            }
            var httpRequest = context.Request;
            Exception responseError = null;
            string responseContent = string.Empty;
            bool IsWriteLogs = false;
            var originalBodyStream = context.Response.Body;
            // Captured before the pipeline runs. If the pipeline throws, the log receives this
            // value, not the 500 set in the catch.
            int responseStatusCode = context.Response.StatusCode;
            using (var responseBody = new MemoryStream())
            {
                context.Response.Body = responseBody;
                try
                {
                    await _next(context);
                    // Read before any InterceptException rewrite, so the log sees the real status
                    // even when the client gets 200.
                    responseStatusCode = context.Response.StatusCode;
                    context.Response.Body = originalBodyStream;
                    // Rewinds the buffer so the reads and copies below start at the first byte.
                    if (responseBody.CanSeek && responseBody.Length > 0 && responseBody.Position > 0)
                            responseBody.Seek(0, SeekOrigin.Begin);

                    int code = context.Response.StatusCode;
                    string json = string.Empty;
                    if (code >= 400)
                    {
                        json = new StreamReader(responseBody).ReadToEnd();
                        IsWriteLogs = true;
                        responseContent = json;
                        if (messageFormatterOptions.InterceptException)
                        {
                            context.Response.StatusCode = 200;
                        }
                        JToken errorData = null;
                        try
                        {
                            // A JSON error body becomes the envelope's data with a fixed message.
                            // Non-JSON text becomes the message itself, and an empty body falls
                            // back to a second fixed message below.
                            errorData = JToken.Parse(json);
                            json = "发生错误";
                        }
                        catch (Exception) { 
                            errorData = null;
                        }
                        
                        json = string.IsNullOrEmpty(json) ? "系统异常" : json;
                        context.Response.ContentType = "application/json; charset=UTF-8";
                        // The HTTP status code is cast to ResponseStatusEnum. For example, a 404
                        // goes in as (ResponseStatusEnum)404 even when the response status was
                        // forced to 200.
                        byte[] errorReponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ReponseHelper.Create(errorData, (ResponseStatusEnum)code, json)));
                        // Set to the envelope's byte count, because the length of the handler's
                        // own output no longer applies.
                        context.Response.ContentLength = errorReponse.Length;
                        await originalBodyStream.WriteAsync(errorReponse, 0, errorReponse.Length);
                    }
                    else
                    {
                        await responseBody.CopyToAsync(originalBodyStream);
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions from later middleware or the handler land here. The status starts
                    // at 500 and may be changed by the branches below.
                    context.Response.StatusCode = 500;
                    responseError = ex;
                    responseContent = ex.Message;
                    IsWriteLogs = true;
                    context.Response.Body = originalBodyStream;
                    if (responseBody.CanSeek && responseBody.Length > 0 && responseBody.Position > 0)
                        responseBody.Seek(0, SeekOrigin.Begin);
                    byte[] response =new byte[0];
                    context.Response.ContentType = "application/json; charset=UTF-8";
                    if (ex is BusinessException)
                    {
                        BusinessException business = ex as BusinessException;

                        if (messageFormatterOptions.InterceptException)
                        {
                            context.Response.StatusCode = 200;
                            response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ReponseHelper.Create(business.ErrData, (ResponseStatusEnum)business.StatusCode, business.Message)));
                        }
                        else
                        {
                            // A non-positive StatusCode keeps the 500, though the envelope still
                            // carries the business code.
                            if (business.StatusCode > 0)
                            {
                                context.Response.StatusCode = business.StatusCode;
                            }
                            response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ReponseHelper.Create(business.ErrData, (ResponseStatusEnum)business.StatusCode, business.Message)));
                        }
                    }
                    else
                    {
                        
                        // Non-business exceptions expose only ex.Message in the envelope, while
                        // the exception object itself goes to the log.
                        response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ReponseHelper.Create(ResponseStatusEnum.系统异常, ex.Message)));
                        if (messageFormatterOptions.InterceptException)
                        {
                            context.Response.StatusCode = 200;
                        }
                    }
                    context.Response.ContentLength = response.Length;
                    await originalBodyStream.WriteAsync(response, 0, response.Length);
                }

            }
            // Error responses and exceptions are always logged. Successful calls are logged only
            // when WriteNormalTake is set, and then with empty content because successful bodies
            // are not captured. HEAD requests are never logged.
            if ((messageFormatterOptions.WriteNormalTake || IsWriteLogs) && context.Request.Method.ToLower() != "head")
            {

                try
                {
                    // Failures in resolving or invoking the log type are swallowed, so they cannot
                    // alter a response that has already been written.
                    var obj = context.RequestServices.GetService(_logs);
                    if (obj != null)
                    {
                        methodInfo.Invoke(obj, new object[]
                    {
                        httpRequest,responseStatusCode,responseContent,responseError
                    });
                    }

                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Flattens a JSON token into bracket-notation keys, with keyName holding the prefix built
        /// so far. Top-level object properties are used bare; deeper ones are wrapped as [name] and
        /// appended to the parent prefix, and array items append [index]. For example,
        /// {"d":[{"e":5}]} recurses with "d", then "d[0]", then "[e]", giving d[0][e]=5. A
        /// top-level scalar gives the empty key, and empty objects or arrays give nothing.
        /// </summary>
        private Dictionary<string, object> JosnToForm(JToken jsonModel, string keyName = "")
        {
            var dics = new Dictionary<string, object>();
            if (jsonModel.Type == JTokenType.Object)
            {
                var dic = jsonModel.ToObject<Dictionary<string, JToken>>();
                var dic2 = new Dictionary<string, object>();
                foreach (var row in dic)
                {
                    if (!string.IsNullOrEmpty(keyName))
                    {
                        dic2 = JosnToForm(row.Value, "[" + row.Key + "]");
                    }
                    else
                    {
                        dic2 = JosnToForm(row.Value, row.Key);
                    }

                    foreach (var row2 in dic2)
                    {
                        dics.Add(keyName + row2.Key, row2.Value);
                    }
                }
            }
            else if (jsonModel.Type == JTokenType.Array)
            {
                var dic2 = new Dictionary<string, object>();
                for (int i = 0; i < jsonModel.Count(); i++)
                {
                    var chil = jsonModel[i];
                    foreach (var row2 in JosnToForm(chil, keyName + "[" + i + "]"))
                    {
                        // Keys from array items already carry the full prefix, so they are added
                        // as they are, unlike in the object branch.
                        dics.Add(row2.Key, row2.Value);
                    }
                }
            }
            else
            {
                dics.Add(keyName, jsonModel.Value<object>());
            }
            return dics;
        }


    }
    public class MessageFormatterOptions
    {
        /// <summary>
        /// When true, successful requests are passed to the log type as well.
        /// </summary>
        public bool WriteNormalTake { get; set; }
        /// <summary>
        /// When true, errors and exceptions are sent with HTTP 200, and the real code appears only
        /// inside the JSON envelope.
        /// </summary>
        public bool InterceptException { get; set; }
    }
}
