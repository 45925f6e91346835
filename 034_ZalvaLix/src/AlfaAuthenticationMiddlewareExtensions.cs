/*
 * Adds AlfaAuthenticationMiddleware to the pipeline; Program calls it after routing and just
 * before UseAuthentication.
 */
using Microsoft.AspNetCore.Builder;

namespace ZalvaLix
{
    public static class AlfaAuthenticationMiddlewareExtensions
    {
        public static IApplicationBuilder UseAlfaAuthenticationMiddleware(
            this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<Authentication.AlfaAuthenticationMiddleware>();
        }
    }
}
