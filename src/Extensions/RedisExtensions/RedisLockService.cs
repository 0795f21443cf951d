/*
 * Takes a Redis lock by setting a key only if it is absent, retrying until a wait deadline passes;
 * success returns a handle holding the database, key and token.
 */
using System;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace QuasaRio.Utility.Extensions.RedisExtensions
{
    public class RedisLockService
    {
        private readonly IDatabase _db;

        public RedisLockService(IConnectionMultiplexer redis)
        {
            _db = redis.GetDatabase();
        }

        public async Task<RedisLockHandle?> TryAcquireAsync(string key, TimeSpan expiration, TimeSpan waitTimeout)
        {
            string lockValue = Guid.NewGuid().ToString();
            DateTime endTime = DateTime.UtcNow.Add(waitTimeout);

            // A zero or negative waitTimeout skips every attempt and returns null.
            while (DateTime.UtcNow < endTime)
            {
                // The expiry lets Redis remove the key even if its holder stops.
                if (await _db.StringSetAsync(key, lockValue, expiration, When.NotExists))
                {
                    return new RedisLockHandle(_db, key, lockValue);
                }

                await Task.Delay(50);
            }

            return null;
        }
    }
}
