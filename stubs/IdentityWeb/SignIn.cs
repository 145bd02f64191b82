// Stand-in for Microsoft.Identity.Web's AddSignIn with Azure AD B2C, which can't be reached here:
// the cookie scheme signs the user in, and the OpenID Connect scheme's challenge sends the browser
// to the local sign-in form that AddMicrosoftIdentityUI serves.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Microsoft.Identity.Web
{
    public static class SignInServiceCollectionExtensions
    {
        public static IServiceCollection AddSignIn(this IServiceCollection services, IConfiguration configuration,
            string configSectionName, string openIdConnectScheme, string cookieScheme)
        {
            services.AddAuthentication(options =>
            {
                options.DefaultScheme = cookieScheme;
                options.DefaultChallengeScheme = openIdConnectScheme;
            })
            .AddCookie(cookieScheme, options => options.LoginPath = LocalSignInHandler.SignInPath)
            .AddScheme<AuthenticationSchemeOptions, LocalSignInHandler>(openIdConnectScheme, null);
            return services;
        }
    }

    // Challenges by redirecting to the local sign-in form; it never authenticates a request itself.
    public class LocalSignInHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SignInPath = "/MicrosoftIdentity/Account/SignIn";

        public LocalSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
            System.Text.Encodings.Web.UrlEncoder encoder) : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() =>
            Task.FromResult(AuthenticateResult.NoResult());

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            var returnUrl = properties?.RedirectUri ?? OriginalPathBase + OriginalPath + Request.QueryString;
            Response.Redirect(SignInPath + QueryString.Create("redirectUri", returnUrl));
            return Task.CompletedTask;
        }
    }
}
