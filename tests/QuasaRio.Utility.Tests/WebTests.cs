/*
 * Integration tests that host this assembly's controllers on an in-memory test server and check
 * the utility library's MVC extensions: route prefixes and namespace groups, BaseController
 * results and the signed-in user, header token authentication and authorization, single-login
 * token checks with expiry stretching, the Swagger enum filter, and a hosted timer. Most tests get
 * a client from MvcClient, which wires the middleware and services, and send tokens made by Token.
 * The controllers at the top are found through AddApplicationPart, so their namespaces drive the
 * route and group assertions.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using QuasaRio.Utility.CommonModels;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;
using QuasaRio.Utility.Swagger;
using QuasaRio.Utility.WebApiAuthentication;
using Swashbuckle.AspNetCore.Swagger;
using Xunit;

namespace QuasaRio.Utility.Tests.Api.Shop
{
    /// <summary>
    /// Only OnSale carries a Description, so the Swagger filter test expects its description for 1
    /// and the bare name OffSale for 2.
    /// </summary>
    public enum GoodsState
    {
        [Description("上架")]
        OnSale = 1,
        OffSale = 2
    }

    /// <summary>
    /// Sits in the Shop namespace, which the route test prefixes with "api"; the enum result is
    /// written as its number, so the response body is "1".
    /// </summary>
    [ApiController]
    [Route("[controller]/[action]")]
    public class GoodsController : ControllerBase
    {
        [HttpGet]
        public GoodsState State() => GoodsState.OnSale;
    }

    /// <summary>
    /// Has no route attribute of its own, yet the route test reaches it at /api/Custom/Get, so the
    /// Shop conventions supply its whole route.
    /// </summary>
    public class CustomController : ControllerBase
    {
        [HttpGet]
        public string Get() => "custom";
    }
}

namespace QuasaRio.Utility.Tests.Api.Admin
{
    /// <summary>
    /// The Admin namespace gets the "v2" prefix in the route test, so this is served at /v2/admin
    /// and grouped as "Admin".
    /// </summary>
    [ApiController]
    [Route("admin")]
    public class AdminController : ControllerBase
    {
        [HttpGet]
        public string Get() => "admin";
    }
}

namespace QuasaRio.Utility.Tests
{
    /// <summary>
    /// Each action uses a different BaseController result helper; the BaseController test compares
    /// their exact JSON.
    /// </summary>
    public class AccountController : BaseController
    {
        [HttpGet]
        public ResponseResult<AuthInfo> Me() => Result(LoginUser);

        [HttpGet]
        public ResponseResult<string> Token() => Result(AutoUserID + "," + LoginToken);

        /// <summary>
        /// The expected JSON maps the arguments to pageIndex 2, pageSize 10, dataList [11,12] and
        /// total 12.
        /// </summary>
        [HttpGet]
        public ResponseResult<ResponsePageResult<int[]>> Page() => PageResult(2, 10, new[] { 11, 12 }, 12);

        [HttpGet]
        public ResponseResult<string> Done() => CompletedResult;

        /// <summary>
        /// The string converts to a ResponseResult whose msg is the text and whose data is an empty
        /// string.
        /// </summary>
        [HttpGet]
        public ResponseResult Saved() => "已保存";

        /// <summary>
        /// Without a token AutoUserID is 0, so LoginUser is read, and the test expects that read to
        /// throw BusinessException with status 2.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public int Anonymous() => AutoUserID == 0 ? LoginUser.UserID : -1;
    }

    public class WebTests
    {
        /// <summary>
        /// Builds a 30-day AuthInfo for the user, with an optional APPID, and signs it with a no-op
        /// callback.
        /// </summary>
        internal static string Token(int userId, string appId = null) =>
            new AuthInfo { UserID = userId, Source = (int)TokenEnum.主站, APPID = appId, ExpireDate = DateTime.Now.AddDays(30) }.CreateToken((_, _, _) => { });

        static async Task<HttpClient> MvcClient(Action<MvcOptions> mvc, Action<IServiceCollection> services = null)
        {
            return await TestApp.ClientAsync(app =>
            {
                // Routing must come before authentication and authorization so endpoint policies
                // are known, and authentication before authorization so the user exists when
                // policies run.
                app.UseRouting();
                app.UseAuthentication();
                app.UseAuthorization();
                app.UseEndpoints(e => e.MapControllers());
            }, s =>
            {
                s.AddControllers(mvc).AddApplicationPart(typeof(WebTests).Assembly);
                // Registers the header scheme under the name "Bearer", reading the token from a
                // header named "token".
                s.AddAuthentication("Bearer").AddHeader(o => o.HeaderTokenKey = "token");
                // The forced requirement makes the "Login" policy refuse requests without a valid
                // bearer token, as the authorization test shows.
                s.AddAuthorization(o => o.AddPolicy("Login", p => p.Requirements.Add(new HeaderAuthorizationRequirement { IsForce = true })));
                s.AddSingleton<IAuthorizationHandler, HeaderAuthorizationHandler>();
                s.AddHttpContextAccessor();
                // Runs last, so a test can add services such as the single-verify store on top of
                // the defaults.
                services?.Invoke(s);
            });
        }

        [Fact]
        public async Task RouteConventions_PrefixNamespace_AndGroupByLastSegment()
        {
            var shop = typeof(Api.Shop.GoodsController).Namespace;
            var admin = typeof(Api.Admin.AdminController).Namespace;
            var host = await TestApp.StartAsync(s => s.AddControllers(o =>
            {
                // Both overloads are used: a bare attribute plus namespace, and a prebuilt
                // RouteConvention.
                o.UseCentralRoutePrefix(new RouteAttribute("api"), shop);
                o.UseCentralRoutePrefix(new RouteConvention(new RouteAttribute("v2"), admin));
                // Groups Shop controllers by their namespace's last segment, giving the group
                // "Shop".
                o.UseNamespaceGroup(new RouteAttribute("api"), shop);
            }).AddApplicationPart(typeof(WebTests).Assembly), app => { app.UseRouting(); app.UseEndpoints(e => e.MapControllers()); });
            var client = Microsoft.AspNetCore.TestHost.HostBuilderTestServerExtensions.GetTestClient(host);

            Assert.Equal("1", await client.GetStringAsync("/api/Goods/State"));
            Assert.Equal("custom", await client.GetStringAsync("/api/Custom/Get"));
            Assert.Equal("admin", await client.GetStringAsync("/v2/admin"));
            // The unprefixed path is 404, so the prefix replaces the plain route rather than
            // adding a second one.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Goods/State")).StatusCode);
            var groups = host.Services.GetRequiredService<IApiDescriptionGroupCollectionProvider>().ApiDescriptionGroups.Items;
            Assert.Contains(groups, g => g.GroupName == "Shop" && g.Items.Any(i => i.RelativePath == "api/Goods/State"));
            Assert.Contains(groups, g => g.GroupName == "Admin");
        }

        [Fact]
        public async Task BaseController_GivesResults_AndReadsSignedInUser()
        {
            var client = await MvcClient(_ => { });
            var token = Token(7);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // The data "7,<token>" shows AutoUserID and LoginToken come from the bearer token
            // sent.
            Assert.Equal("{\"status\":1,\"msg\":\"操作成功\",\"data\":\"7," + token + "\"}", await client.GetStringAsync("/Account/Token"));
            var me = JsonConvert.DeserializeObject<ResponseResult<AuthInfo>>(await client.GetStringAsync("/Account/Me"));
            Assert.Equal((7, (int)TokenEnum.主站), (me.data.UserID, me.data.Source));
            Assert.Equal("{\"status\":1,\"msg\":\"操作成功\",\"data\":{\"dataList\":[11,12],\"pageSize\":10,\"pageIndex\":2,\"total\":12}}", await client.GetStringAsync("/Account/Page"));
            Assert.Equal("{\"status\":1,\"msg\":\"操作成功\",\"data\":null}", await client.GetStringAsync("/Account/Done"));
            Assert.Equal("{\"status\":1,\"msg\":\"已保存\",\"data\":\"\"}", await client.GetStringAsync("/Account/Saved"));

            client.DefaultRequestHeaders.Authorization = null;
            // The test server passes unhandled app exceptions back to the caller, so the
            // BusinessException surfaces here instead of an error status.
            var ex = await Assert.ThrowsAsync<BusinessException>(() => client.GetAsync("/Account/Anonymous"));
            Assert.Equal(("未登录", 2), (ex.Message, ex.StatusCode));
        }

        [Fact]
        public async Task HeaderAuthentication_SignsInAjaxRequestsWithGoodToken()
        {
            // A bare pipeline that writes the authenticated user id, or 0 when nobody is signed
            // in.
            Action<IApplicationBuilder> showUser = app =>
            {
                app.UseAuthentication();
                app.Run(ctx => ctx.Response.WriteAsync(ctx.User.ToAuthInfo().UserID.ToString()));
            };
            var client = await TestApp.ClientAsync(showUser, s => s.AddAuthentication("Bearer").AddHeader(o => o.HeaderTokenKey = "token"));
            var byDefault = await TestApp.ClientAsync(showUser, s => s.AddAuthentication("Bearer").AddHeader());
            HttpRequestMessage Request(bool ajax, string token)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "/");
                if (ajax) request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                if (token != null) request.Headers.Add("token", token);
                return request;
            }

            // A good token without X-Requested-With still yields 0, so this scheme only signs in
            // AJAX requests.
            Assert.Equal("0", await (await client.SendAsync(Request(false, Token(7)))).Content.ReadAsStringAsync());
            Assert.Equal("7", await (await client.SendAsync(Request(true, Token(7)))).Content.ReadAsStringAsync());
            // With no key configured the scheme still reads the "token" header.
            Assert.Equal("7", await (await byDefault.SendAsync(Request(true, Token(7)))).Content.ReadAsStringAsync());
            var missing = await Assert.ThrowsAsync<BusinessException>(() => client.SendAsync(Request(true, null)));
            Assert.Equal(("请传入token", 2), (missing.Message, missing.StatusCode));
            var bad = await Assert.ThrowsAsync<BusinessException>(() => client.SendAsync(Request(true, Token(7) + "x")));
            Assert.Equal(("请传入正确的token", 2), (bad.Message, bad.StatusCode));
        }

        [Fact]
        public async Task HeaderAuthorization_PassesBearerToken_AndRefusesOthersWhenForced()
        {
            var client = await MvcClient(_ => { });
            async Task<HttpStatusCode> Get(string path, string authorization)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, path);
                if (authorization != null) request.Headers.TryAddWithoutValidation("Authorization", authorization);
                return (await client.SendAsync(request)).StatusCode;
            }

            Assert.Equal(HttpStatusCode.OK, await Get("/Account/Me", "Bearer " + Token(7)));
            Assert.Equal(HttpStatusCode.Unauthorized, await Get("/Account/Me", null));
            Assert.Equal(HttpStatusCode.Unauthorized, await Get("/Account/Me", "Bearer " + Token(7) + "x"));
            // A raw token without the "Bearer " scheme is refused like a missing one.
            Assert.Equal(HttpStatusCode.Unauthorized, await Get("/Account/Me", Token(7)));
        }

        [Fact]
        public async Task TokenSingleVerify_PassesOnlyCachedUsers_AndStretchesNearExpiry()
        {
            var cache = new Dictionary<string, string>();
            var stored = new List<(string Key, TimeSpan? Time)>();
            // The setter records each write with its lifetime; the getter reads the dictionary,
            // returning null for unknown keys.
            var client = await MvcClient(_ => { }, s => s.AddTokenSingleVerify((_, k, v, t) => { cache[k] = v; stored.Add((k, t)); }, (_, k) => cache.GetValueOrDefault(k)));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token(8, "app"));

            // A validly signed token is still refused until its user is in the store.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/Account/Me")).StatusCode);

            // The key is built from user id 8 and APPID "app"; with 20 days left the request
            // passes and nothing is written.
            cache["QuasarioUser_8_app"] = new AuthInfo { UserID = 8, ExpireDate = DateTime.Now.AddDays(20) }.ToJsonString();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Account/Me")).StatusCode);
            Assert.Empty(stored);

            // With 5 days left the stored expiry moves 45 days on, and the lifetime passed to the
            // setter is about 5 + 45 = 50 days.
            var soon = DateTime.Now.AddDays(5);
            cache["QuasarioUser_8_app"] = new AuthInfo { UserID = 8, ExpireDate = soon }.ToJsonString();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Account/Me")).StatusCode);
            Assert.Equal("QuasarioUser_8_app", Assert.Single(stored).Key);
            Assert.Equal(soon.AddDays(45), cache["QuasarioUser_8_app"].ParseToJson<AuthInfo>().ExpireDate);
            Assert.InRange(stored[0].Time.Value.TotalDays, 49.9, 50);
        }

        [Fact]
        public async Task SwaggerEnumFilter_AppendsValuesAndDescriptions()
        {
            var host = await TestApp.StartAsync(s =>
            {
                s.AddControllers().AddApplicationPart(typeof(WebTests).Assembly);
                // Both assemblies are scanned so enums from the tests and from the library get
                // descriptions.
                s.AddSwaggerGen(o => o.DocumentFilter<SwaggerEnumFilter>(new List<System.Reflection.Assembly> { typeof(WebTests).Assembly, typeof(SwaggerEnumFilter).Assembly }));
            }, app => { });

            var schemas = host.Services.GetRequiredService<ISwaggerProvider>().GetSwagger("v1").Components.Schemas;

            // Each value is written as "value:description", falling back to the member name,
            // joined by commas after a leading "-".
            Assert.Equal("-1:上架,2:OffSale", schemas["GoodsState"].Description);
            Assert.Equal("-0:操作失败,1:操作成功,2:未登录,3:没有权限,4:系统异常", schemas["ResponseStatusEnum"].Description);
        }

        public class CountingTimer : Extensions.ITimer
        {
            /// <summary>
            /// Static so the test can read the count across the instances the timer service
            /// creates.
            /// </summary>
            public static int Runs;

            public void Execute()
            {
                // Incremented atomically because runs may happen on other threads; only the first
                // run throws.
                if (Interlocked.Increment(ref Runs) == 1) throw new InvalidOperationException("first");
            }
        }

        [Fact]
        public async Task AddTimer_RunsRepeatedly_AndGoesOnAfterThrow()
        {
            var logs = new TestLogs();
            using var host = new HostBuilder()
                .ConfigureLogging(l => l.AddProvider(logs))
                .ConfigureServices(s => s.AddTimer<CountingTimer>(o => o.Interval = 20))
                .Build();

            await host.StartAsync();
            // Polls every 20 ms, up to 250 times (about 5 seconds), until at least three runs are
            // counted.
            for (var i = 0; i < 250 && Volatile.Read(ref CountingTimer.Runs) < 3; i++) await Task.Delay(20);
            await host.StopAsync();

            Assert.True(CountingTimer.Runs >= 3);
            // The first run's exception is logged with this message and the timer keeps running.
            Assert.Contains(logs.Errors, e => e.Message == "计时器错误:first");
        }
    }
}
