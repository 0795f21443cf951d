using QuasaRio.Utility.Filters;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// 统一返回结果
    /// </summary>
    public static class ReponseHelper
    {
        /// <summary>
        /// 创建返回结果
        /// </summary>
        /// <param name="data">返回Data</param>
        /// <param name="status">返回状态码</param>
        /// <param name="msg">返回消息</param>
        /// <returns></returns>
        public static ResponseResult Create(object data, ResponseStatusEnum status, string msg)
        {
            return new ResponseResult() { data = data, status = status, msg = msg };
        }

        /// <summary>
        /// 创建不带Data的返回结果
        /// </summary>
        /// <param name="status">返回状态码</param>
        /// <param name="msg">返回消息</param>
        /// <returns></returns>
        public static ResponseResult Create(ResponseStatusEnum status, string msg)
        {
            return Create(null, status, msg);
        }
    }
}
