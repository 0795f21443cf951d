/*
 * Test helpers. TestApp builds and starts a generic host on an in-memory TestServer from
 * caller-supplied service and pipeline setup, and returns either the host or an HttpClient wired
 * to it. TestLogs is a logger provider that is also its own logger and keeps only Error and
 * Critical entries for assertions.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace QuasaRio.Utility.Tests
{
    /// <summary>
    /// 在 TestServer 中启动一个 ASP.NET Core 管道
    /// </summary>
    static class TestApp
    {
        public static async Task<IHost> StartAsync(Action<IServiceCollection> services, Action<IApplicationBuilder> app, TestLogs logs = null)
        {
            var host = new HostBuilder()
                .ConfigureLogging(l => { if (logs != null) l.AddProvider(logs); })
                .ConfigureWebHost(web => web.UseTestServer().ConfigureServices(services).Configure(app))
                .Build();
            await host.StartAsync();
            return host;
        }

        public static async Task<HttpClient> ClientAsync(Action<IApplicationBuilder> app, Action<IServiceCollection> services = null, TestLogs logs = null)
        {
            // Services is optional, so a null setup is wrapped into a delegate that does nothing.
            var host = await StartAsync(s => services?.Invoke(s), app, logs);
            return host.GetTestClient();
        }
    }

    /// <summary>
    /// 收集写入的错误日志
    /// </summary>
    class TestLogs : ILoggerProvider, ILogger
    {
        public ConcurrentQueue<(string Message, Exception Exception)> Errors { get; } = new();

        /// <summary>
        /// Every category gets this same instance, so all errors land in one queue.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;

        /// <summary>
        /// Scopes are not tracked.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Messages are formatted when logged. Levels below Error are dropped here even though
            // IsEnabled reports true for all.
            if (logLevel >= LogLevel.Error) Errors.Enqueue((formatter(state, exception), exception));
        }

        public void Dispose() { }
    }
}
