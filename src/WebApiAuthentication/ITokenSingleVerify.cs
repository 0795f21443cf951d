using QuasaRio.Utility.Helpers;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    /// <summary>
    /// 自定义Token <see cref="TokenVerify"/>
    /// </summary>
    public interface ITokenSingleVerify
    {
        /// <summary>
        /// 默认表单返回AuthInfo
        /// </summary>
        /// <param name="temAuthInfo"></param>
        /// <returns></returns>
        bool IsEffective(AuthInfo temAuthInfo);
    }
}
