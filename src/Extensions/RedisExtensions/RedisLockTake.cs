/*
 * Holds a Redis lock for the lifetime of one object: the constructor takes it or throws with code
 * 429, and Dispose releases it.
 */
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using System;
using QuasaRio.Utility.Filters;

namespace QuasaRio.Utility.Extensions.RedisExtensions;
public class RedisLockTake : IDisposable
{
    private readonly string token;
    private readonly string key;
    private readonly ILogger<RedisExtensions> logger;
    private readonly IDatabase database;

    public RedisLockTake(ILogger<RedisExtensions> logger
        , IDatabase redisDatabase
        , string key
        , string errMsg = "访问过于频繁，请稍后重试"
        , int timeOut = 1)
    {
        // A fresh random token per instance lets LockRelease delete the key only while it still
        // holds this token.
        this.token = Guid.NewGuid().ToString("N").ToLower();
        this.key = key;
        this.logger = logger;
        this.database = redisDatabase;
        // LockTake sets the key only if it is absent, with an expiry of timeOut seconds.
        var isLock = this.database.LockTake(this.key, this.token, TimeSpan.FromSeconds(timeOut));
        if (!isLock)
        {
            throw new BusinessException(errMsg, 429);
        }
    }
    public void Dispose()
    {
        this.database.LockRelease(this.key, this.token);
    }
}
