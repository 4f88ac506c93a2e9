/*
 * Adds an API key scheme to ASP.NET Core authentication. AddApiKeySupport registers
 * ApiKeyAuthenticationHandler under the scheme name from ApiKeyAuthenticationOptions. For each
 * request that authenticates with this scheme, the handler asks IGetApiKeyQuery whether keys are
 * switched on and whether the header's value is accepted.
 */
using System;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Gallerel.Agent.Core.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Core.Middlewares
{
    public class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
    {
        /// <summary>
        /// Scheme name used both at registration and as the authentication type of the identity
        /// issued on success.
        /// </summary>
        public const string DefaultScheme = "API Key";
        public const string HeaderName = "X-ApiKey";
    }

    /// <summary>
    /// Authenticates a request by its X-ApiKey header. Without the header the request stays
    /// anonymous, so [Authorize] answers 401; a wrong key fails. With keys disabled every request
    /// passes.
    /// </summary>
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationOptions>
    {
        private readonly IGetApiKeyQuery _getApiKeyQuery;

        public ApiKeyAuthenticationHandler(IOptionsMonitor<ApiKeyAuthenticationOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, IGetApiKeyQuery getApiKeyQuery) : base(options, logger, encoder)
        {
            _getApiKeyQuery = getApiKeyQuery;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // When keys are disabled, the header is never read, so a request with a wrong key also
            // passes.
            if (_getApiKeyQuery.IsEnabled)
            {
                if (!Request.Headers.TryGetValue(ApiKeyAuthenticationOptions.HeaderName, out var apiKey))
                {
                    // NoResult leaves the request unauthenticated without an error, so endpoints
                    // that do not require authorization still run.
                    return Task.FromResult(AuthenticateResult.NoResult());
                }

                if (!_getApiKeyQuery.IsValid(apiKey))
                {
                    return Task.FromResult(AuthenticateResult.Fail("Invalid API key."));
                }
            }

            // Giving ClaimsIdentity an authentication type makes IsAuthenticated true. The
            // identity carries no claims, so it can satisfy only policies that just require an
            // authenticated user.
            var principal = new ClaimsPrincipal(new ClaimsIdentity(Scheme.Name));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
        }
    }

    public static class AuthenticationBuilderExtensions
    {
        /// <summary>
        /// Registers the "API Key" scheme.
        /// </summary>
        public static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, Action<ApiKeyAuthenticationOptions> options)
        {
            return authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, ApiKeyAuthenticationHandler>(ApiKeyAuthenticationOptions.DefaultScheme, options);
        }
    }
}
