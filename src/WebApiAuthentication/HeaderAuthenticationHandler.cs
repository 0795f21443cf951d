/*
 * Authenticates Ajax requests using a token carried in a configurable request header, which
 * AccessTokenFormat decodes into a ticket. Other requests get no result from this scheme.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.JWTFormat;

namespace QuasaRio.Utility.WebApiAuthentication
{
    public class HeaderAuthenticationHandler : AuthenticationHandler<HeaderAuthenticationOptions>
    {
        public HeaderAuthenticationHandler(IOptionsMonitor<HeaderAuthenticationOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, ISystemClock clock)
            : base(options, logger, encoder, clock)
        { }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!Request.IsAjaxRequest())
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            // A missing or undecodable token yields a faulted task holding BusinessException code
            // 2 rather than a failed result, so callers awaiting authentication see the exception
            // itself.
            if (!Request.Headers.ContainsKey(Options.HeaderTokenKey))
                return Task.FromException<AuthenticateResult>(new BusinessException("请传入token", 2));

            // Several header values convert to one comma-joined string when passed to Unprotect.
            var token = Request.Headers[Options.HeaderTokenKey];

            AccessTokenFormat accessTokenFormat = new AccessTokenFormat();
            AuthenticationTicket ticket = accessTokenFormat.Unprotect(token);
            if (ticket == null)
            {//无效的token
                return Task.FromException<AuthenticateResult>(new BusinessException("请传入正确的token", 2));
            }
            else
            {
                return Task.FromResult(AuthenticateResult.Success(ticket));
            }
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Runs the base class's once-per-request authentication, which caches the result and
            // turns exceptions into failures, before the default challenge.
            HandleAuthenticateOnceSafeAsync();
            return base.HandleChallengeAsync(properties);
        }

    }
}
