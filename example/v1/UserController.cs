/*
 * Sample v1 controller built on the library's base-controller helpers. Login issues a token and
 * caches its AuthInfo, Me returns the user the base class resolves from the request, and Page
 * slices a fixed list of 25 strings into one page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using QuasaRio.Utility.CommonModels;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Extensions.RedisExtensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;

namespace Example.v1
{
    public class UserController : BaseController
    {
        private readonly IDistributedCache cache;

        public UserController(IDistributedCache cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// 登录：生成Token，并把AuthInfo存入缓存供单点登录校验
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public ResponseResult<string> Login(int userId)
        {
            // Every token is issued for the main-site source with a 30-day expiry counted from
            // local time.
            var authInfo = new AuthInfo { UserID = userId, Source = (int)TokenEnum.主站, ExpireDate = DateTime.Now.AddDays(30) };
            // CreateToken supplies the cache key and a lifetime in seconds. The AuthInfo is stored
            // under that key for that long, so later requests can check the token against the
            // cache.
            var token = authInfo.CreateToken((key, _, seconds) => cache.SetCache(key, authInfo, TimeSpan.FromSeconds(seconds)));
            return Result(token);
        }

        /// <summary>
        /// 当前登录人
        /// </summary>
        [HttpGet]
        public ResponseResult<AuthInfo> Me()
        {
            return Result(LoginUser);
        }

        /// <summary>
        /// 分页列表
        /// </summary>
        [HttpGet]
        public ResponseResult<ResponsePageResult<List<string>>> Page([FromQuery] PageQuery query)
        {
            // For example, PageIndex 3 with PageSize 10 yields item21 to item25 with total 25, as
            // the paging test shows.
            var rows = Enumerable.Range(1, 25).Select(i => "item" + i).Pageing(query.PageIndex, query.PageSize, out int total);
            return PageResult(query.PageIndex, query.PageSize, rows, total);
        }
    }
}
