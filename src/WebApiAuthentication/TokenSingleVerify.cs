/*
 * Checks a token's AuthInfo against its cache entry and moves that entry's expiry forward when it
 * nears its end. The cache is reached only through the delegates supplied at registration.
 */
using System;
using QuasaRio.Utility;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    public class TokenSingleVerify : ITokenSingleVerify
    {
        Action<IServiceProvider, string, string, TimeSpan?> setCache;
        Func<IServiceProvider, string, string> getCache;

        IServiceProvider serviceProvider;

        public TokenSingleVerify(
            IServiceProvider _serviceProvider,
            Action<IServiceProvider, string, string, TimeSpan?> _setCache,
            Func<IServiceProvider, string, string> _getCache)
        {
            setCache = _setCache;
            getCache = _getCache;
            serviceProvider = _serviceProvider;
        }

        public bool IsEffective(AuthInfo temAuthInfo)
        {

            if (temAuthInfo == null) return false;
            string key = AuthInfoExtension.GetKey(temAuthInfo);
            // A missing entry becomes an empty string before parsing.
            string value = getCache.Invoke(serviceProvider, key) ?? "";

            AuthInfo authInfo = value.ParseToJson<AuthInfo>();
            if (authInfo == null) return false;

            //若redis中的token快要到期，且本地token没有失效
            if (authInfo?.ExpireDate < DateTime.Now.AddDays(10))
            {
                // For example, a cached expiry 3 days away becomes 48 days away, and the cache
                // lifetime is reset to that span.
                authInfo.ExpireDate = authInfo.ExpireDate.AddDays(45);

                //重设有效时间
                setCache.Invoke(serviceProvider, key, authInfo.ToJsonString(), authInfo.ExpireDate - DateTime.Now);
            }

            // True means only that a parsable entry exists under the key; its contents are not
            // compared with the token.
            return true;

        }
    }
}
