/*
 * Registers HeaderAuthenticationHandler as an authentication scheme through four AddHeader
 * overloads. Each overload fills in a default and forwards to the next, and the chain ends in
 * AddScheme. Callers may omit the scheme name, which defaults to
 * HeaderAuthenticationDefaults.AuthenticationSchema, and the options callback, which defaults to a
 * no-op.
 */
using Microsoft.AspNetCore.Authentication;
using System;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    /// <summary>
    /// 扩展
    /// </summary>
    public static class AuthenticationBuilderExtension
    {
        /// <summary>
        /// 在webapi里的Header里添加扩展
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static AuthenticationBuilder AddHeader(this AuthenticationBuilder builder)
        {
            // Forwards with the default scheme name, then passes through the schema overload.
            return builder.AddHeader(HeaderAuthenticationDefaults.AuthenticationSchema);
        }

        /// <summary>
        /// 在webapi里的Header里添加扩展
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static AuthenticationBuilder AddHeader(this AuthenticationBuilder builder, string schema)
        {
            // The empty lambda keeps HeaderAuthenticationOptions at its defaults.
            return builder.AddHeader(schema, _ => { });
        }

        /// <summary>
        /// 在webapi里的Header里添加扩展
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="configureOptions"></param>
        /// <returns></returns>
        public static AuthenticationBuilder AddHeader(this AuthenticationBuilder builder,
            Action<HeaderAuthenticationOptions> configureOptions)
        {
            // Keeps the caller's options callback and only supplies the default scheme name.
            return builder.AddHeader(HeaderAuthenticationDefaults.AuthenticationSchema, configureOptions);
        }

        /// <summary>
        /// 在webapi里的Header里添加扩展
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="schema"></param>
        /// <param name="configureOptions"></param>
        /// <returns></returns>
        public static AuthenticationBuilder AddHeader(this AuthenticationBuilder builder, string schema,
            Action<HeaderAuthenticationOptions> configureOptions)
        {
            // Ties the scheme name to HeaderAuthenticationOptions and the handler type. Every
            // other overload ends up here.
            return builder.AddScheme<HeaderAuthenticationOptions, HeaderAuthenticationHandler>(schema, configureOptions);
        }
    }
}
