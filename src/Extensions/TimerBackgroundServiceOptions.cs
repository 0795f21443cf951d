/*
 * Sets the pause, in milliseconds, between timer runs.
 */
namespace QuasaRio.Utility.Extensions;
public class TimerBackgroundServiceOptions
{
    /// <summary>
    /// 默认1秒执行
    /// </summary>
    public int Interval { get; set; }
}
