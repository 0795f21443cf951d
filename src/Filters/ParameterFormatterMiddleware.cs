/*
 * Rewrites JSON request bodies into form fields before later middleware run. Invoke buffers the
 * body and reads it as UTF-8. It then parses it with a Newtonsoft JToken and flattens it through
 * JosnToForm into bracketed keys. Finally it switches ContentType to form-urlencoded and replaces
 * Request.Form with those fields. The body stream is rewound, so the raw JSON can still be read
 * downstream. Any failure leaves the request unchanged, and the pipeline always continues.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuasaRio.Utility.Filters
{
    /// <summary>
    /// 统一json请求参数处理
    /// </summary>
    public class ParameterFormatterMiddleware
    {
        private readonly RequestDelegate _next;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="next"></param>
        public ParameterFormatterMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// 分割post中的Json参数
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {

            // Buffering lets the body be read here and read again by later middleware.
            context.Request.EnableBuffering();
            if (context.Request.ContentType != null && context.Request.ContentType.ToLower().IndexOf("application/json") != -1)
            {
                try
                {
                    // Result blocks the request thread until the asynchronous read finishes.
                    string BodyContent = new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync().Result ?? "";
                    context.Request.EnableBuffering();
                    // Rewinds so downstream readers see the whole body rather than an exhausted
                    // stream.
                    context.Request.Body.Position = 0;
                    // An empty or malformed body makes Parse throw; the empty catch then skips the
                    // conversion.
                    JToken o = JToken.Parse(BodyContent);
                    Dictionary<string, object> ModelList = JosnToForm(o);
                    Dictionary<string, StringValues> Args = new Dictionary<string, StringValues>();
                    foreach (var item in ModelList)
                    {
                        // Each flattened value becomes its ToString text as a single form value.
                        Args.Add(item.Key, new StringValues(item.Value.ToString()));
                    }

                    // Changing the content type makes later form reads and model binding treat the
                    // request as a form.
                    context.Request.ContentType = "application/x-www-form-urlencoded";
                    context.Request.Form = new FormCollection(Args);
                }
                catch (Exception)
                {
                }
            }
            await _next(context);
        }

        /// <summary>
        /// Json转换成Form表单格式
        /// </summary>
        /// <param name="jsonModel"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private Dictionary<string, dynamic> JosnToForm(JToken jsonModel, string keyName = "")
        {
            Dictionary<string, dynamic> Args = new Dictionary<string, dynamic>();

            // For example {"a":{"b":1},"c":[2,3]} yields a[b]=1, c[0]=2 and c[1]=3; empty objects
            // and arrays add no entries.
            if (jsonModel.Type == JTokenType.Object)
            {
                var jObject = jsonModel.ToObject<Dictionary<string, JToken>>();
                Dictionary<string, dynamic> ModelList = new Dictionary<string, dynamic>();
                foreach (var item in jObject)
                {
                    if (!string.IsNullOrEmpty(keyName))
                    {
                        // Nested property names are wrapped in brackets here, and the parent name
                        // is prefixed when the results are merged below.
                        ModelList = JosnToForm(item.Value, "[" + item.Key + "]");
                    }
                    else
                    {
                        ModelList = JosnToForm(item.Value, item.Key);

                    }
                    foreach (var item1 in ModelList)
                    {
                        Args.Add(keyName + item1.Key, item1.Value);
                    }
                }
            }
            else if (jsonModel.Type == JTokenType.Array)
            {
                Dictionary<string, dynamic> ModelList = new Dictionary<string, dynamic>();
                for (int i = 0; i < jsonModel.Count(); i++)
                {
                    JToken item = jsonModel[i];
                    // Arrays pass the full prefix down with the index, so the returned keys are
                    // already complete and are added unchanged.
                    var d = JosnToForm(item, keyName + "[" + i + "]");
                    foreach (var item1 in d)
                    {
                        Args.Add(item1.Key, item1.Value);
                    }
                }

            }
            else
            {
                // Leaf values take the accumulated key; a top-level primitive body gets the empty
                // key.
                Args.Add(keyName, jsonModel.Value<dynamic>());
            }



            return Args;
        }




    }
}
