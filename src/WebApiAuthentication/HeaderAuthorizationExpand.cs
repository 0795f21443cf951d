/*
 * Registers TokenSingleVerify as the singleton ITokenSingleVerify. It receives the caller's cache
 * write and read delegates and the provider that resolves it, and that provider is passed back on
 * each cache call.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using System;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    public static class HeaderAuthorizationExpand
    {
        public static void AddTokenSingleVerify(this IServiceCollection services,
            Action<IServiceProvider, string, string, TimeSpan?> setCache, Func<IServiceProvider, string, string> getCache)
        {
            services.AddSingleton<ITokenSingleVerify>(p => new TokenSingleVerify(p, setCache, getCache));
        }

    }
}
