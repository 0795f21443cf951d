/*
 * Registers a singleton IRedisExtensions and adds IDistributedCache helpers that store objects as
 * Json.NET strings. Writers serialize the value and store it, with an optional absolute expiry
 * relative to now, and readers fetch the string and deserialize it. The TryCache overloads that
 * take a func form a cache-aside path: a missing, unparsable or default-valued entry runs the
 * func, and a non-default result is written back before it is returned. Readers catch
 * deserialization errors instead of throwing them.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace QuasaRio.Utility.Extensions.RedisExtensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Options are configured only when an action is given, but the singleton is registered
        /// either way. The same collection is returned for chaining.
        /// </summary>
        public static IServiceCollection AddRedisExtensions(this IServiceCollection services, Action<RedisLongIncrementOptions> action = null)
        {
            if (action != null)
            {
                services.Configure(action);
            }

            services.AddSingleton<IRedisExtensions, RedisExtensions>();
            return services;
        }

        /// <summary>
        /// 将对象序列化后存入缓存
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <param name="v">缓存对象</param>
        /// <param name="time">过期时间</param>
        public static void SetCache<T>(this IDistributedCache distributedCache, string key, T v, TimeSpan? time = null)
        {
            // A null v is stored as the JSON text "null". Any non-null time, including zero, is
            // passed through as the expiry.
            var str = JsonConvert.SerializeObject(v);
            if (time.HasValue)
                distributedCache.SetString(key, str, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = time });
            else
                distributedCache.SetString(key, str);
        }

        /// <summary>
        /// 将对象序列化后异步存入缓存
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <param name="v">缓存对象</param>
        /// <param name="time">过期时间</param>
        public static async Task SetCacheAsync<T>(this IDistributedCache distributedCache, string key, T v, TimeSpan? time = null)
        {
            // Async twin of SetCache with the same serialization and expiry rules.
            var str = JsonConvert.SerializeObject(v);
            if (time.HasValue)
                await distributedCache.SetStringAsync(key, str, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = time });
            else
                await distributedCache.SetStringAsync(key, str);
        }

        /// <summary>
        /// 从缓存中获取对象
        /// 如果缓存中没有该缓存，并且提供了委托func，则会将委托返回的值装入缓存
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <param name="time">委托返回值的过期时间</param>
        /// <param name="func">委托</param>
        /// <returns></returns>
        public static T TryCache<T>(this IDistributedCache distributedCache, string key, TimeSpan? time = null, Func<T> func = null)
        {
            // Example with T=int: if the key holds "0", it deserializes to 0, which equals
            // default. The entry is then treated as a miss and func runs. If func also returns 0,
            // nothing is written and 0 is returned.
            T result = default;
            var json = distributedCache.GetString(key);
            var isNull = false;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>(json);
                    // The null check comes first so that Equals is never called on null. For
                    // reference types it catches only null, and for value types it catches values
                    // such as 0 or false.
                    if (result == null || result.Equals(default(T)))
                    {
                        isNull = true;
                    }
                }
                catch (Exception ex)
                {
                    // Unparsable JSON counts as a miss, so a supplied func replaces the stored
                    // entry.
                    isNull = true;
                }
            }
            else
            {
                isNull = true;
            }
            // Without a func, a miss returns default(T) or the default-valued deserialized result.
            if (isNull && func != null)
            {
                // func runs outside the try, so its exceptions reach the caller. Serialization or
                // write failures after it are swallowed, and the fetched value is still returned.
                result = func();
                try
                {
                    if (result != null && !result.Equals(default(T)))
                    {
                        json = JsonConvert.SerializeObject(result);
                        // Here a null or zero time stores the entry with no expiry options, unlike
                        // SetCache.
                        if (time == null || time == TimeSpan.Zero)
                            distributedCache.SetString(key, json);
                        else
                            distributedCache.SetString(key, json, new DistributedCacheEntryOptions
                            {
                                AbsoluteExpirationRelativeToNow = time
                            });
                    }

                }
                catch (Exception ex)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 从缓存中异步获取对象
        /// 如果缓存中没有该缓存，并且提供了委托func，则会将委托返回的值装入缓存
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <param name="time">委托返回值的过期时间</param>
        /// <param name="func">委托</param>
        /// <returns></returns>
        public static async Task<T> TryCacheAsync<T>(this IDistributedCache distributedCache, string key, TimeSpan? time = null, Func<Task<T>> func = null)
        {
            // Async mirror of the synchronous cache-aside TryCache. The func is awaited, and the
            // same miss, default-value and write-back rules apply.
            T result = default;
            var json = await distributedCache.GetStringAsync(key);
            var isNull = false;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>(json);
                    if (result == null || result.Equals(default(T)))
                    {
                        isNull = true;
                    }
                }
                catch (Exception ex)
                {
                    isNull = true;
                }
            }
            else
            {
                isNull = true;
            }
            if (isNull && func != null)
            {
                result = await func();
                try
                {
                    if (result != null && !result.Equals(default(T)))
                    {
                        json = JsonConvert.SerializeObject(result);
                        if (time == null || time == TimeSpan.Zero)
                            await distributedCache.SetStringAsync(key, json);
                        else
                            await distributedCache.SetStringAsync(key, json, new DistributedCacheEntryOptions
                            {
                                AbsoluteExpirationRelativeToNow = time
                            });
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return result;
        }
        /// <summary>
        /// 从缓存中获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <returns></returns>
        public static T TryCache<T>(this IDistributedCache distributedCache, string key)
        {
            // No miss handling. A missing or unparsable entry and a stored default value all
            // return default(T), so callers cannot tell absence apart from a cached default.
            T result = default;
            var json = distributedCache.GetString(key);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception ex)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// 从缓存中异步获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="distributedCache">分布式缓存</param>
        /// <param name="key">缓存键</param>
        /// <returns></returns>
        public static async Task<T> TryCacheAsync<T>(this IDistributedCache distributedCache, string key)
        {
            // Async version of the plain read. It follows the same rules and swallows
            // deserialization errors.
            T result = default;
            var json = await distributedCache.GetStringAsync(key);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception ex)
                {
                }
            }

            return result;
        }

    }
}
