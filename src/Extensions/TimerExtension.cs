/*
 * Registers a type as the ITimer run by the hosted timer loop, with optional interval settings.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRio.Utility.Extensions;
public static class TimerExtension
{
    /// <summary>
    /// 计时器
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="services"></param>
    public static void AddTimer<T>(this IServiceCollection services, Action<TimerBackgroundServiceOptions>? options = null) where T : ITimer
    {
        services.Configure(options ?? (_ => { }));
        services.AddTransient(typeof(ITimer), typeof(T));
        // AddHostedService adds the loop only once; after several AddTimer calls, GetService
        // resolves only the last registered timer.
        services.AddHostedService<TimerBackgroundService>();
    }
}
