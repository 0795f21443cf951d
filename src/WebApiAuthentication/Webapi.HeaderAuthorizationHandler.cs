/*
 * Authorization handler that checks a Bearer token in the Authorization header of the current
 * request. A missing header, a value without the Bearer prefix, or a token that AccessTokenFormat
 * cannot turn into a ticket fails the requirement only when IsForce is set, and otherwise lets it
 * pass with no identity added. For a valid ticket, its first identity is added to the user, but
 * only after a registered ITokenSingleVerify service, if any, accepts the ticket's AuthInfo.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using QuasaRio.Utility;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    public class HeaderAuthorizationHandler : AuthorizationHandler<HeaderAuthorizationRequirement>
    {
        private IHttpContextAccessor httpContextAccessor;

        public HeaderAuthorizationHandler(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, HeaderAuthorizationRequirement requirement)
        {
            if (!httpContextAccessor.HttpContext.Request.Headers.ContainsKey("Authorization"))
            {//非webapi请求
                if (requirement.IsForce)
                {//验证不通过
                    context.Fail();
                }
                else
                {
                    context.Succeed(requirement);
                }
            }
            else
            {//是webapi请求
                // When the header has several values, the StringValues-to-string conversion joins
                // them with commas.
                string token = httpContextAccessor.HttpContext.Request.Headers["Authorization"];

                // The prefix check is case-sensitive, so a value such as "bearer abc" is treated
                // as a non-Bearer header.
                if (token.StartsWith("Bearer "))
                {
                    AccessTokenFormat accessTokenFormat = new AccessTokenFormat();
                    // Only the part after the prefix is unprotected, so "Bearer abc.def" passes
                    // "abc.def".
                    AuthenticationTicket ticket = accessTokenFormat.Unprotect(token.Substring("Bearer ".Length));
                    if (ticket == null)
                    {//无效的token
                        if (requirement.IsForce)
                        {//验证不通过
                            context.Fail();
                        }
                        else
                        {
                            context.Succeed(requirement);
                        }
                    }
                    else
                    {
                        // Any exception while resolving the service is swallowed and leaves
                        // singleVerify null. The ticket is then accepted without the single-login
                        // check.
                        ITokenSingleVerify singleVerify = null;
                        try
                        {
                            singleVerify = httpContextAccessor.HttpContext.RequestServices.GetService<ITokenSingleVerify>();
                        }
                        catch (Exception) { }

                        if (singleVerify != null)
                        {
                            //单点登录并刷新过期时间
                            if (singleVerify.IsEffective(ticket.Principal.ToAuthInfo()))
                            {
                                // Adding the ticket's identity makes its claims visible on the
                                // user for the rest of the request.
                                context.User.AddIdentity(ticket.Principal.Identities.FirstOrDefault());
                                context.Succeed(requirement);
                            }
                            else if (requirement.IsForce)
                            {//验证不通过
                                context.Fail();
                            }
                            else
                            {
                                context.Succeed(requirement);
                            }
                        }
                        else
                        {
                            // With no single-login service, a ticket that unprotects successfully
                            // is enough to authorize.
                            context.User.AddIdentity(ticket.Principal.Identities.FirstOrDefault());
                            context.Succeed(requirement);
                        }
                    }
                }
                else
                {
                    if (requirement.IsForce)
                    {//验证不通过
                        context.Fail();
                    }
                    else
                    {
                        context.Succeed(requirement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// IsForce defaults to false, so unless it is set, requests without a valid token still pass
    /// this requirement.
    /// </summary>
    public class HeaderAuthorizationRequirement : IAuthorizationRequirement
    {
        /// <summary>
        /// 是否强制需要登录
        /// </summary>
        public bool IsForce { get; set; }
    }
}
