/*
 * Builds and runs the example web host. Controllers in the UserController namespace get an "api"
 * route prefix and namespace grouping. Requests are authenticated from a header named "token", and
 * the "Login" policy adds a header requirement with IsForce set. Redis is registered twice: as a
 * shared multiplexer, and as the distributed cache that the single-token check writes to and reads
 * from. A LogTimer is scheduled with an interval of 60000, and MessageFormatterMiddle is given
 * RequestLogWriter for request logging.
 */
using Example;
using Example.v1;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Extensions.RedisExtensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Swagger;
using QuasaRio.Utility.WebApiAuthentication;
using StackExchange.Redis;
using System.Reflection;

var builder = WebApplication.CreateBuilder(args);
var redis = builder.Configuration.GetConnectionString("Redis");
var controllerNamespace = typeof(UserController).Namespace;

builder.Services.AddControllers(o =>
{
    o.UseCentralRoutePrefix(new RouteAttribute("api"), controllerNamespace);
    o.UseNamespaceGroup(new RouteAttribute("api"), controllerNamespace);
});
builder.Services.AddAuthentication("Bearer").AddHeader(o => o.HeaderTokenKey = "token");
builder.Services.AddAuthorization(o => o.AddPolicy("Login", p => p.Requirements.Add(new HeaderAuthorizationRequirement { IsForce = true })));
builder.Services.AddSingleton<IAuthorizationHandler, HeaderAuthorizationHandler>();
builder.Services.AddHttpContextAccessor();

builder.Services.AddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(redis));
builder.Services.AddStackExchangeRedisCache(o => o.Configuration = redis);
builder.Services.AddRedisExtensions(o => o.InstanceName = "example:");
// These two delegates are how the single-token check stores and reads values. The write sets a
// string with an absolute expiry of the given span, and the read returns the string, or null on a
// miss. Both go through the registered IDistributedCache.
builder.Services.AddTokenSingleVerify(
    (sp, key, value, time) => sp.GetRequiredService<IDistributedCache>().SetString(key, value, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = time }),
    (sp, key) => sp.GetRequiredService<IDistributedCache>().GetString(key));

builder.Services.AddTimer<LogTimer>(o => o.Interval = 60000);
builder.Services.AddSwaggerGen(o => o.DocumentFilter<SwaggerEnumFilter>(new List<Assembly> { typeof(SwaggerEnumFilter).Assembly }));
builder.Services.AddSingleton<RequestLogWriter>();

var app = builder.Build();
app.UseAgencyForwardedHeaders();
// Placed ahead of authentication, authorization and the controllers, so everything registered
// after it runs inside this middleware.
app.UseMiddleware<MessageFormatterMiddle>(typeof(RequestLogWriter), new MessageFormatterOptions { InterceptException = true });
app.UseSwagger();
// Authentication has to come before authorization so the policy handler sees the user built from
// the token header.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

namespace Example
{
    /// <summary>
    /// 定时任务：每次执行写一条日志
    /// </summary>
    public class LogTimer : QuasaRio.Utility.Extensions.ITimer
    {
        private readonly ILogger<LogTimer> logger;

        public LogTimer(ILogger<LogTimer> logger)
        {
            this.logger = logger;
        }

        public void Execute()
        {
            logger.LogInformation("定时任务执行 {Time}", DateTime.Now);
        }
    }

    /// <summary>
    /// MessageFormatterMiddle 调用的请求日志
    /// </summary>
    public class RequestLogWriter
    {
        private readonly ILogger<RequestLogWriter> logger;

        public RequestLogWriter(ILogger<RequestLogWriter> logger)
        {
            this.logger = logger;
        }

        public void WriteLogs(HttpRequest request, int statusCode, string content, Exception exception)
        {
            // Logged at Warning with the exception attached; a null exception just logs the
            // message line.
            logger.LogWarning(exception, "{Method} {Path} {StatusCode} {Content}", request.Method, request.Path, statusCode, content);
        }
    }
}
