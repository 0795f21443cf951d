/*
 * Holds a taken Redis lock's key and owner value and releases it on async dispose.
 * LockReleaseAsync removes the key only while it still holds this value, so a key taken since by
 * another owner is left alone.
 */
using System;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace QuasaRio.Utility.Extensions.RedisExtensions
{
    /// <summary>
    /// 已获取的Redis锁，释放时解锁
    /// </summary>
    public class RedisLockHandle : IAsyncDisposable
    {
        private readonly IDatabase _db;
        private readonly string _key;
        private readonly string _value;

        public RedisLockHandle(IDatabase db, string key, string value)
        {
            _db = db;
            _key = key;
            _value = value;
        }

        /// <summary>
        /// 只在key仍是本持有者的值时删除
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await _db.LockReleaseAsync(_key, _value);
        }
    }
}
