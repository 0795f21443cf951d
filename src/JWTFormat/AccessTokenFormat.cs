/*
 * Bridges the ticket-format interface to the custom token. Protect turns the ticket's principal
 * into AuthInfo and encrypts it with BaseToken, and Unprotect decodes a token string back into a
 * ticket. HeaderAuthenticationHandler calls Unprotect directly on the request header value.
 */
using Microsoft.AspNetCore.Authentication;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Principal;
using QuasaRio.Utility.Filters;

namespace QuasaRio.Utility.JWTFormat
{
    public class AccessTokenFormat : ISecureDataFormat<AuthenticationTicket>
    {
        public const string TicketCookieKey = "DCLOGINKEY";
        /// <summary>
        /// 域的概念
        /// </summary>
        public const string TicketCookieDomain = ".webapp.example";

        //继承的接口需要实现这个Protect方法，这个方法传入的是一个票据，方法的返回值
        //是加密后的Token字符串，在JWT验证里，Token就是我们的票据。
        public string Protect(AuthenticationTicket data)
        {
            AuthInfo temp = data.Principal.ToAuthInfo();

            //用JWT工具，自己定义了一个密钥JWTSECRET，用此密钥把票据序列化成JWT格式的Token，
            //JWTSECRT由于加密和解密都是同一个程序，所以这里自己设定了一个密钥，
            //如果是分立应用，两者之间必须使用同一密钥。
            BaseToken baseToken = new BaseToken();
            return baseToken.EncryptToken(temp);
        }

        //这个重载方法不管他，估计是留给WebAPI调用的。
        public string Protect(AuthenticationTicket data, string purpose)
        {
            // The purpose argument is ignored, so both overloads produce the same token.
            AuthInfo temp = data.Principal.ToAuthInfo();
            BaseToken baseToken = new BaseToken();
            return baseToken.EncryptToken(temp);
        }

        //解压，把JWT格式的Token或者说是加密后的Token解密成原来的票据，然后从这个票据里
        //取出其中的AuthenticationProperties部分，返回到验证中间件。后续验证的字符串总
        //要经过该方法处置，返回的票据中含有用户信息。
        public AuthenticationTicket Unprotect(string protectedText)
        {
            try
            {
                BaseToken baseToken = new BaseToken();
                AuthInfo authInfo = baseToken.DecodeToken(protectedText);
                if (authInfo != null)
                {
                    // The rebuilt ticket is labelled with the "Cookies" scheme whatever scheme
                    // asked for it.
                    return new AuthenticationTicket(authInfo.ToIdentity(), "Cookies");
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any decoding exception is swallowed and reported as null, the same signal as a
                // token that decodes to nothing.
                return null;
            }
        }

        public AuthenticationTicket Unprotect(string protectedText, string purpose)
        {
            // Purpose is ignored here as well.
            return this.Unprotect(protectedText);
        }
    }

}
