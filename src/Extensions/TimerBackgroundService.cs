/*
 * Runs a hosted loop that resolves ITimer from a fresh DI scope, calls Execute, then waits
 * Interval milliseconds before the next run. An exception from one run is logged and the loop goes
 * on; cancellation ends it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QuasaRio.Utility.Extensions;
public class TimerBackgroundService : BackgroundService
{
    private ILogger<TimerBackgroundService> logger;
    private IServiceProvider serviceProvider;
    private TimerBackgroundServiceOptions timerBackgroundServiceOptions;
    public TimerBackgroundService(IOptions<TimerBackgroundServiceOptions> options
        , ILogger<TimerBackgroundService> logger
        , IServiceProvider serviceProvider)
    {
        this.logger = logger;
        this.serviceProvider = serviceProvider;
        this.timerBackgroundServiceOptions = options.Value;
        // An unset Interval of 0 becomes 1000 ms, written back into options.Value.
        if (this.timerBackgroundServiceOptions.Interval == 0)
        {
            this.timerBackgroundServiceOptions.Interval = 1000;
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.Run(async () =>
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    using var scope = serviceProvider.CreateScope();
                    // GetService returns null when no ITimer is registered, and the call is then
                    // skipped; a new scope per run gives scoped and transient dependencies fresh
                    // instances each time.
                    var timer = scope.ServiceProvider.GetService<ITimer>();
                    timer?.Execute();
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"计时器错误:{ex.Message}");
                }
                // The delay starts after each run ends, so runs are spaced Interval apart from
                // finish to start; cancellation during the delay throws and ends the task.
                await Task.Delay(timerBackgroundServiceOptions.Interval, stoppingToken);
            }
        });
    }
}
