using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace QuasaRio.Utility.Tests
{
    /// <summary>
    /// 在 TestServer 中启动一个 ASP.NET Core 管道
    /// </summary>
    static class TestApp
    {
        public static async Task<IHost> StartAsync(Action<IServiceCollection> services, Action<IApplicationBuilder> app)
        {
            var host = new HostBuilder()
                .ConfigureWebHost(web => web.UseTestServer().ConfigureServices(services).Configure(app))
                .Build();
            await host.StartAsync();
            return host;
        }

        public static async Task<HttpClient> ClientAsync(Action<IApplicationBuilder> app, Action<IServiceCollection> services = null)
        {
            var host = await StartAsync(s => { s.AddLogging(); services?.Invoke(s); }, app);
            return host.GetTestClient();
        }
    }
}
