/*
 * Carries a status code and a response payload with the message, so the exception middleware can
 * answer a thrown business error with structured data.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRio.Utility.Filters.CustomException
{
    /// <summary>
    /// 业务自定义异常
    /// </summary>
    public class BusinessException: Exception
    {
        /// <summary>
        /// http状态码
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// 异常错误对应下的数据
        /// </summary>
        public object ErrData { get; set; }
        public BusinessException(string message,int statusCode=400) : base(message)
        {
            ErrData = new
            {
                message
            };
            StatusCode = statusCode;
        }
        /// <summary>
        /// The base message becomes JSON of both values. For example, ("bad", new { id = 1 }) gives
        /// {"errData":{"id":1},"message":"bad"}, and the middleware returns that text as the
        /// message.
        /// </summary>
        public BusinessException(string message,object errData, int statusCode = 400) : base(JsonConvert.SerializeObject(
            new { errData,message }))
        {
          ErrData = new
            {
                errData,
                message
            };
            StatusCode = statusCode;
        }
    }
}
