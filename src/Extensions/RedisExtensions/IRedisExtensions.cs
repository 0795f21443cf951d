namespace QuasaRio.Utility.Extensions.RedisExtensions;
public interface IRedisExtensions
{
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="errMsg">获取锁超时返回的错误提示</param>
    /// <param name="func"></param>
    /// <param name="timeOut">key的过期时间</param>
    /// <returns></returns>
    T CreateRedisLock<T>(string key, Func<T> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1800);
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <param name="key"></param>
    /// <param name="func"></param>
    /// <param name="errMsg"></param>
    /// <param name="timeOut"></param>
    /// <returns></returns>
    void CreateRedisLock(string key, Action func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1800);
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="errMsg">获取锁超时返回的错误提示</param>
    /// <param name="func"></param>
    /// <param name="timeOut">key的过期时间</param>
    /// <returns></returns>
    Task<T> CreateRedisLockAsync<T>(string key, Func<Task<T>> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1800);
    /// <summary>
    /// redis分布式锁
    /// </summary>
    /// <param name="key"></param>
    /// <param name="func"></param>
    /// <param name="errMsg"></param>
    /// <param name="timeOut"></param>
    /// <returns></returns>
    Task CreateRedisLockAsync(string key, Func<Task> func, string errMsg = "访问过于频繁，请稍后重试", int timeOut = 1800);
    /// <summary>
    /// 设置自增
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value">加几</param>
    /// <param name="verify">需要检查配额吗</param>
    /// <param name="allowMax">允许的最大值</param>
    /// <param name="errMsg">超出配额的错误提示</param>
    /// <returns></returns>
    long RedisLongIncrement(string key, long value, bool verify = true, long allowMax = 1000, string errMsg = "服务器繁忙，请稍后重试");
    /// <summary>
    /// 设置自增
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value">加几</param>
    /// <param name="verify">需要检查配额吗</param>
    /// <param name="allowMax">允许的最大值</param>
    /// <param name="errMsg">超出配额的错误提示</param>
    /// <returns></returns>
    Task<long> RedisLongIncrementAsync(string key, long value, bool verify = true, long allowMax = 1000, string errMsg = "服务器繁忙，请稍后重试");
    /// <summary>
    /// 通过服务注册提供，无需手动调用
    /// </summary>
    /// <param name="serviceProvider"></param>
    void SetRequestServices(IServiceProvider serviceProvider) { }
}
