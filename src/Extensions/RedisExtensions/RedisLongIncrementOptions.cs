/*
 * Holds the prefix added to every key by the counter methods.
 */
namespace QuasaRio.Utility.Extensions.RedisExtensions;
public class RedisLongIncrementOptions
{
    public string InstanceName { get; set; } = string.Empty;
}
