/*
 * Converts between AuthInfo and a ClaimsPrincipal so that token data can travel as claims.
 * ToIdentity writes each field as a string claim, and ToAuthInfo reads the same claim names back,
 * parsing the numbers and the date and keeping defaults where a claim is missing or cannot be
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace QuasaRio.Utility.JWTFormat
{
    public static class AuthExpand
    {
        public static ClaimsPrincipal ToIdentity(this AuthInfo? authInfo)
        {
            // A null AuthInfo gives a null principal, just as ToAuthInfo gives null for a null
            // principal.
            if (authInfo == null)
                return null;
            string expand = string.Empty;
            // The identity uses the authentication type Basic, with UserID as the name claim type
            // and UserRole as the role claim type. As a result, Identity.Name returns the user id
            // and IsInRole compares against the role number as text.
            ClaimsIdentity identity = new ClaimsIdentity(new List<Claim>
            {
                new Claim("UserID",authInfo.UserID.ToString()),
                new Claim("UserRole",authInfo.UserRole.ToString()),
                new Claim("Source",authInfo.Source.ToString()),
                new Claim("APPID",authInfo.APPID??""),
                new Claim("SourceKey",authInfo.SourceKey??""),
                new Claim("ExpireDate",authInfo.ExpireDate.ToString("yyyy-MM-dd HH:mm:ss.fff")),
                new Claim("Expand",expand),
            }, "Basic", "UserID", "UserRole");
            return new ClaimsPrincipal(identity);
        }

        public static AuthInfo? ToAuthInfo(this ClaimsPrincipal? claimsPrincipal)
        {
            if (claimsPrincipal != null)
            {
                var userIdStr = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "UserID")?.Value;
                var userId = 0;
                int.TryParse(userIdStr, out userId);
                // A UserID claim that is missing, unparsable or not positive falls back to a claim
                // spelled UserId. If both fail, UserID ends up as 0.
                if (userId <= 0)
                {
                    userIdStr = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "UserId")?.Value;
                    int.TryParse(userIdStr, out userId);
                }

                var userRoleStr = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "UserRole")?.Value;
                var userRoleId = 0;
                int.TryParse(userRoleStr, out userRoleId);

                var sourceStr = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "Source")?.Value;
                var sourceValue = 0;
                int.TryParse(sourceStr, out sourceValue);

                var expireDateStr = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "ExpireDate")?.Value;
                var expireDate = new DateTime();
                // If the date cannot be parsed, TryParse leaves DateTime.MinValue.
                DateTime.TryParse(expireDateStr, out expireDate);

                return new AuthInfo()
                {
                    ExpireDate = expireDate,
                    Source = sourceValue,
                    UserID = userId,
                    UserRole = userRoleId,
                    SourceKey = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "SourceKey")?.Value,
                    APPID = claimsPrincipal.Claims.FirstOrDefault(p => p.Type == "APPID")?.Value
                };
            }
            return null;
        }


    }
}
