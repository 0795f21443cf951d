/*
 * Integration tests against a Redis server at localhost:6379. They cover lock helpers that run a
 * callback and reject a held key, a capped counter kept under the instance-name prefix, a lock
 * service that returns disposable handles, and read-through cache helpers that store JSON. The
 * tests share one lazily opened connection, and each uses a fresh Guid key so runs do not collide.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Utility.Extensions.RedisExtensions;
using QuasaRio.Utility.Filters;
using StackExchange.Redis;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class RedisTests
    {
        /// <summary>
        /// Lazy, so the connection opens on first use and is then shared by every test and service
        /// provider.
        /// </summary>
        internal static readonly Lazy<ConnectionMultiplexer> Redis = new(() => ConnectionMultiplexer.Connect("localhost:6379"));

        internal static ServiceProvider Services(string instanceName)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConnectionMultiplexer>(Redis.Value);
            // The cache reuses the shared multiplexer instead of opening its own connection.
            services.AddStackExchangeRedisCache(o => o.ConnectionMultiplexerFactory = () => Task.FromResult<IConnectionMultiplexer>(Redis.Value));
            services.AddRedisExtensions(o => o.InstanceName = instanceName);
            return services.BuildServiceProvider();
        }

        [Fact]
        public async Task RedisLock_RunsOnce_AndRefusesHeldKey()
        {
            var redis = Services("test:").GetRequiredService<IRedisExtensions>();
            var key = "lock:" + Guid.NewGuid();
            var runs = 0;

            var result = redis.CreateRedisLock(key, () =>
            {
                runs++;
                // While the outer lock is held, a second attempt on the same key throws
                // BusinessException with status 429 and the given message instead of running.
                var held = Assert.Throws<BusinessException>(() => redis.CreateRedisLock(key, () => 0, "busy"));
                Assert.Equal(429, held.StatusCode);
                Assert.Equal("busy", held.Message);
                return 7;
            });
            Assert.Equal(7, result);
            Assert.Equal(1, runs);

            // 锁在完成后释放，异步版本可再次取得
            await redis.CreateRedisLockAsync(key, async () => { await Task.Yield(); runs++; });
            // The async variant can take the same key again, which shows the sync lock was
            // released when its callback returned.
            Assert.Equal(2, runs);
            Assert.False(await Redis.Value.GetDatabase().KeyExistsAsync(key));
        }

        [Fact]
        public async Task RedisLongIncrement_CountsUnderInstanceName_AndStopsAtMax()
        {
            var instance = "test:" + Guid.NewGuid() + ":";
            var redis = Services(instance).GetRequiredService<IRedisExtensions>();

            // Incrementing by 2 from nothing gives 2, then +1 reaches the cap of 3. The value
            // lives under the instance prefix followed by "n".
            Assert.Equal(2, redis.RedisLongIncrement("n", 2, allowMax: 3));
            Assert.Equal(3, await redis.RedisLongIncrementAsync("n", 1, allowMax: 3));
            Assert.Equal(3, (long)await Redis.Value.GetDatabase().StringGetAsync(instance + "n"));
            // Going past allowMax throws BusinessException with status 400 and leaves the stored
            // 3. With verify false the cap is skipped and the count becomes 4.
            var ex = await Assert.ThrowsAsync<BusinessException>(() => redis.RedisLongIncrementAsync("n", 1, allowMax: 3));
            Assert.Equal(400, ex.StatusCode);
            Assert.Equal(4, redis.RedisLongIncrement("n", 1, verify: false));
        }

        [Fact]
        public async Task RedisLockService_HandleWhileFree_NullWhileHeld()
        {
            var service = new RedisLockService(Redis.Value);
            var key = "lock:" + Guid.NewGuid();

            var handle = await service.TryAcquireAsync(key, TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(200));
            Assert.NotNull(handle);
            // A second attempt on a held key returns null rather than throwing.
            Assert.Null(await service.TryAcquireAsync(key, TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(200)));

            // Disposing the handle frees the key, so the next attempt gets a handle.
            await handle.DisposeAsync();
            await using var again = await service.TryAcquireAsync(key, TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(200));
            Assert.NotNull(again);
        }

        [Fact]
        public async Task RedisLockHandle_LeavesKeyTakenByAnother()
        {
            var db = Redis.Value.GetDatabase();
            var key = "lock:" + Guid.NewGuid();
            var handle = await new RedisLockService(Redis.Value).TryAcquireAsync(key, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
            await Task.Delay(300);
            // After the pause another owner overwrites the key, so the old handle no longer owns
            // it.
            await db.StringSetAsync(key, "other", TimeSpan.FromSeconds(30));

            await handle.DisposeAsync();
            // Disposing the stale handle must leave the other owner's value in place.
            Assert.Equal("other", (string)await db.StringGetAsync(key));
            // Cleanup, since no handle owns the key now.
            await db.KeyDeleteAsync(key);
        }

        [Fact]
        public async Task TryCache_ReadsThroughOnMiss_AndStoresJson()
        {
            var cache = Services("").GetRequiredService<IDistributedCache>();
            var key = "cache:" + Guid.NewGuid();
            var calls = 0;

            // On a miss the factory runs and its result is stored. The second call hits the cache
            // and returns 5 without calling the factory, so calls stays 1.
            Assert.Equal(5, cache.TryCache(key, TimeSpan.FromMinutes(1), () => { calls++; return 5; }));
            Assert.Equal(5, cache.TryCache(key, TimeSpan.FromMinutes(1), () => { calls++; return 6; }));
            Assert.Equal(1, calls);
            // Values are stored as JSON text, so 5 is kept as the string "5".
            Assert.Equal("5", await cache.GetStringAsync(key));

            await cache.SetCacheAsync(key, new[] { "a" }, TimeSpan.FromMinutes(1));
            Assert.Equal(new[] { "a" }, await cache.TryCacheAsync<string[]>(key));
            // A null expiry is accepted on the async read-through path, and the stored value is
            // then readable by the sync overload.
            Assert.Equal(new[] { "b" }, await cache.TryCacheAsync(key + ":miss", null, () => Task.FromResult(new[] { "b" })));
            Assert.Equal(new[] { "b" }, cache.TryCache<string[]>(key + ":miss"));

            // 不可读的JSON视为未命中
            cache.SetString(key, "not json");
            Assert.Null(cache.TryCache<string[]>(key));
        }
    }
}
