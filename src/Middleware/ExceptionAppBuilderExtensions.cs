/*
 * Registers the exception-handling middleware; add it early so it wraps and catches errors thrown
 * by later components.
 */
using Microsoft.AspNetCore.Builder;

namespace QuasaRio.Utility.Middleware
{
    /// <summary>
    /// 用户异常日志扩展
    /// </summary>
    public static class ExceptionAppBuilderExtensions
    {
        public static IApplicationBuilder UserException(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ExceptionHandlerMiddleware>();
        }
    }
}
