/*
 * Gives authorized API controllers a shared base, and defines the response envelope types they
 * return. A controller that derives from BaseController gets the route template controller/action
 * and the "Login" authorization policy. It also gets helpers that read the caller's identity and
 * bearer token from the current request. Result, PageResult and CompletedResult wrap payloads in
 * ResponseResult<T> with the success status and message. PageResult also nests the list and paging
 * numbers in ResponsePageResult<T>. The implicit conversions let a bare string or value stand in
 * for a success envelope.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using QuasaRio.Utility.Helpers;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.Filters
{
    /// <summary>
    ///  默认验证API控制器
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    [Authorize("Login")]
    public class BaseController : ControllerBase
    {
        /// <summary>
        /// 自动获取当前登录人ID
        /// </summary>
        public int AutoUserID
        {
            get
            {
                // The claims principal is converted again on every read and nothing is cached, so
                // repeated reads in one action repeat the conversion.
                AuthInfo auth = this.Request.HttpContext.User.ToAuthInfo();
                // A missing AuthInfo and a UserID of zero or below both count as not logged in, so
                // the result is 0 rather than an exception; LoginUser applies the same test but
                // throws.
                if (auth != null && auth.UserID > 0)
                {
                    return auth.UserID;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 自动获取当前登录人信息
        /// </summary>
        public AuthInfo LoginUser
        {
            get
            {
                AuthInfo auth = this.Request.HttpContext.User.ToAuthInfo();
                if (auth != null && auth.UserID > 0)
                {
                    return auth;
                }
                else
                {
                    // Status code 2 marks the not-logged-in case, and throwing means actions can
                    // use LoginUser without a null check.
                    throw new BusinessException("未登录", 2);
                }
            }
        }
        /// <summary>
        /// 获取登陆产生的Token
        /// </summary>
        /// <returns></returns>
        public string LoginToken
        {
            get
            {
                string AccessToken = string.Empty;
                Microsoft.Extensions.Primitives.StringValues headerValue;
                // Reads the raw header without checking the token; an absent header leaves
                // AccessToken as the empty string, never null.
                if (this.Request.Headers.TryGetValue("Authorization", out headerValue))
                {
                    // Replace removes every occurrence of "Bearer ", not only a leading one; when
                    // several header values exist, StringValues.ToString joins them with commas
                    // first.
                    AccessToken = headerValue.ToString().Replace("Bearer ", "");
                }
                return AccessToken; ;
            }
        }



        /// <summary>
        /// 完成结果集
        /// </summary>
        public ResponseResult<string> CompletedResult
        {
            get
            {
                // A new object is built on every access, so a caller may change msg or data
                // without affecting other requests.
                return new ResponseResult<string>() { msg = "操作成功", status = ResponseStatusEnum.操作成功 };
            }
        }

        /// <summary>
        /// 返回分页列表结果集
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="data"></param>
        /// <param name="total"></param>
        [NonAction]
        public ResponseResult<ResponsePageResult<T>> PageResult<T>(int pageIndex, int pageSize, T data, long total)
        {
            // Values are stored as passed, with no range check; for example PageResult(2, 20,
            // list, 135) yields data.PageIndex 2, data.PageSize 20, data.Total 135 and
            // data.DataList list.
            return new ResponseResult<ResponsePageResult<T>>() { status = ResponseStatusEnum.操作成功, msg = "操作成功", data = new ResponsePageResult<T>() { DataList = data, PageSize = pageSize, PageIndex = pageIndex, Total = total } };

        }

        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="data"></param>

        [NonAction]
        public ResponseResult<T> Result<T>(T data)
        {
            return new ResponseResult<T>() { status = ResponseStatusEnum.操作成功, msg = "操作成功", data = data };
        }

    }

    /// <summary>
    /// API返回格式
    /// </summary>

    public class ResponseResult
    {
        /// <summary>
        /// 返回状态码
        /// </summary>
        public ResponseStatusEnum status { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 返回Data
        /// </summary>
        public object data { get; set; }


        /// <summary>
        ///  string隐士转换
        /// </summary>
        /// <param name="msg"></param>
        public static implicit operator ResponseResult(string msg)
        {
            // data is set to the empty string rather than left null, so the serialized envelope
            // always carries a data value.
            return new ResponseResult()
            {
                msg = msg,
                status = ResponseStatusEnum.操作成功,
                data = ""
            };
        }



    }


    /// <summary>
    ///  自动实体转换API格式
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ResponseResult<T>
    {
        /// <summary>
        /// 返回状态码
        /// </summary>
        public ResponseStatusEnum status { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 返回Data
        /// </summary>
        public T data { get; set; }


        /// <summary>
        ///  value隐士转换
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator ResponseResult<T>(T value)
        {
            // Lets a method declared to return ResponseResult<T> simply return a T, which is
            // wrapped with the success status and message.
            return new ResponseResult<T>()
            {
                msg = "操作成功",
                status = ResponseStatusEnum.操作成功,
                data = value,
            };
        }
    }




    /// <summary>
    /// 返回分页格式
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ResponsePageResult<T>
    {
        /// <summary>
        /// 返回列表数据
        /// </summary>
        public T DataList { get; set; }

        /// <summary>
        /// 每页大小
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 总记录数
        /// </summary>

        public long Total { get; set; }

    }



}
