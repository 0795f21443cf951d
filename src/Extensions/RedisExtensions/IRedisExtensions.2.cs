using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace QuasaRio.Utility.Extensions.RedisExtensions
{
    public interface IRedisExtensions
    {
        /// <summary>
        /// timeOut defaults to 1; errMsg is the message used when the lock is already held by
        /// another caller.
        /// </summary>
        T CreateRedisLock<T>(string key, Func<T> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1);
        void CreateRedisLock(string key, Action func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1);
        Task<T> CreateRedisLockAsync<T>(string key, Func<Task<T>> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1);
        Task CreateRedisLockAsync(string key, Func<Task> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1);
        /// <summary>
        /// When verify is true, allowMax caps the counter at 100 by default, and errMsg is the
        /// message used once it is exceeded.
        /// </summary>
        Task<long> RedisLongIncrementAsync(string key, long value, bool verify = true, long allowMax = 100, string errMsg = "服务器繁忙，请稍后重试");
        long RedisLongIncrement(string key, long value, bool verify = true, long allowMax = 100, string errMsg = "服务器繁忙，请稍后重试");
    }
}
