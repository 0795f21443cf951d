/*
 * Wraps a Redis connection to run delegates under a distributed lock and to keep bounded counters.
 * Each CreateRedisLock overload builds a RedisLockTake, which takes the lock in its constructor or
 * throws. It then runs the delegate and releases the lock when the using block ends, also when the
 * delegate throws. The increment methods prefix keys with the configured InstanceName and can
 * refuse to add once the stored count reaches allowMax. Lock keys are used as given, without that
 * prefix.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StackExchange.Redis;
using QuasaRio.Utility.Filters;

namespace QuasaRio.Utility.Extensions.RedisExtensions;
public class RedisExtensions : IRedisExtensions
{
    private readonly IDistributedCache distributedCache;
    private readonly IDatabase redisDatabase;
    private readonly ILogger<RedisExtensions> logger;
    private readonly RedisLongIncrementOptions redisLongIncrementOptions;

    public RedisExtensions(IDistributedCache distributedCache
        , ILogger<RedisExtensions> logger
        , IConnectionMultiplexer connectionMultiplexer
        , IOptions<RedisLongIncrementOptions> options)
    {
        this.distributedCache = distributedCache;
        this.logger = logger;
        this.redisDatabase = connectionMultiplexer.GetDatabase();
        var optionValue = options.Value;
        // When the options value is null, an empty InstanceName is used, so counter keys are
        // exactly the caller's key; with InstanceName "app:" and key "orders" the stored key is
        // "app:orders".
        if (optionValue == null)
        {
            optionValue = new RedisLongIncrementOptions();
            optionValue.InstanceName = string.Empty;
        }
        this.redisLongIncrementOptions = optionValue;
    }
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="errMsg">获取锁超时返回的错误提示</param>
    /// <param name="func"></param>
    /// <param name="timeOut">key的过期时间</param>
    /// <returns></returns>
    public T CreateRedisLock<T>(string key
        , Func<T> func
        , string errMsg = "访问过于频繁，请稍后重试"
        , int timeOut = 30 * 60)
    {
        // timeOut is the lock's expiry in seconds, so the default 30 * 60 gives 1800 seconds. If
        // the key is already held, the constructor throws at once, with no waiting or retry, and
        // func never runs.
        using (var redisLockTake = new RedisLockTake(this.logger, this.redisDatabase, key, errMsg, timeOut))
        {
            return func.Invoke();
        }
    }
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <param name="key"></param>
    /// <param name="func"></param>
    /// <param name="errMsg"></param>
    /// <param name="timeOut"></param>
    /// <returns></returns>
    public void CreateRedisLock(string key
        , Action func
        , string errMsg = "访问过于频繁，请稍后重试"
        , int timeOut = 30 * 60)
    {
        using (var redisLockTake = new RedisLockTake(this.logger, this.redisDatabase, key, errMsg, timeOut))
        {
            func.Invoke();
        }
    }
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="errMsg">获取锁超时返回的错误提示</param>
    /// <param name="func"></param>
    /// <param name="timeOut">key的过期时间</param>
    /// <returns></returns>
    public async Task<T> CreateRedisLockAsync<T>(string key
        , Func<Task<T>> func
        , string errMsg = "访问过于频繁，请稍后重试"
        , int timeOut = 30 * 60)
    {
        using (var redisLockTake = new RedisLockTake(this.logger, this.redisDatabase, key, errMsg, timeOut))
        {
            // The await sits inside the using block, so the lock stays held until the returned
            // task completes, not just until it has started.
            return await func.Invoke();
        }
    }
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <param name="key"></param>
    /// <param name="func"></param>
    /// <param name="errMsg"></param>
    /// <param name="timeOut"></param>
    /// <returns></returns>
    public async Task CreateRedisLockAsync(string key
        , Func<Task> func
        , string errMsg = "访问过于频繁，请稍后重试"
        , int timeOut = 30 * 60)
    {
        using (var redisLockTake = new RedisLockTake(this.logger, this.redisDatabase, key, errMsg, timeOut))
        {
            await func.Invoke();
        }
    }

    /// <summary>
    /// 设置自增
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value">加几</param>
    /// <param name="verify">需要检查配额吗</param>
    /// <param name="allowMax">允许的最大值</param>
    /// <param name="errMsg">超出配额的错误提示</param>
    /// <returns></returns>
    public long RedisLongIncrement(string key
        , long value
        , bool verify = true
        , long allowMax = 1000
        , string errMsg = "服务器繁忙，请稍后重试")
    {
        if (verify)
        {
            // Adding 0 reads the current count; Redis treats a missing key as 0 and stores it.
            var nowNum = this.redisDatabase.StringIncrement(this.redisLongIncrementOptions.InstanceName + key, 0);
            // The check uses the count before value is added: with allowMax 1000 and a stored 999,
            // adding 5 passes and returns 1004, while a stored 1000 throws with code 400 and
            // nothing is added.
            if (nowNum >= allowMax)
            {
                throw new BusinessException(errMsg, 400);
            }
        }
        // With verify false no limit applies; the result is the count after adding value, and a
        // negative value lowers it.
        return this.redisDatabase.StringIncrement(this.redisLongIncrementOptions.InstanceName + key, value);
    }
    /// <summary>
    /// 设置自增
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value">加几</param>
    /// <param name="verify">需要检查配额吗</param>
    /// <param name="allowMax">允许的最大值</param>
    /// <param name="errMsg">超出配额的错误提示</param>
    /// <returns></returns>
    public async Task<long> RedisLongIncrementAsync(string key
        , long value
        , bool verify = true
        , long allowMax = 1000
        , string errMsg = "服务器繁忙，请稍后重试")
    {
        if (verify)
        {
            long nowNum = await this.redisDatabase.StringIncrementAsync(this.redisLongIncrementOptions.InstanceName + key, 0);
            if (nowNum >= allowMax)
            {
                throw new BusinessException(errMsg, 400);
            }
        }

        return await this.redisDatabase.StringIncrementAsync(this.redisLongIncrementOptions.InstanceName + key, value);
    }
}
