// Stand-in for Microsoft.Identity.Web.UI's account pages with Azure AD B2C: a plain local sign-in form
// (given name, surname, email) that signs in with the claims B2C issues, and sign-out.
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Identity.Web.UI
{
    public static class MicrosoftIdentityUIExtensions
    {
        public static IMvcBuilder AddMicrosoftIdentityUI(this IMvcBuilder builder)
        {
            builder.AddApplicationPart(typeof(AccountController).Assembly);
            return builder;
        }
    }

    [Route("MicrosoftIdentity/Account/[action]")]
    public class AccountController : Controller
    {
        /// <summary>
        /// The library's SignIn challenges the identity provider; this stub serves a local form
        /// instead and signs in anyone who fills all three fields, without a password.
        /// </summary>
        [HttpGet]
        public IActionResult SignIn(string redirectUri = "/")
        {
            var html = "<!DOCTYPE html><html><head><title>Sign in</title></head><body>" +
                "<h2>Sign in</h2><form method=\"post\">" +
                "<input type=\"hidden\" name=\"redirectUri\" value=\"" + WebUtility.HtmlEncode(redirectUri) + "\" />" +
                "<p><label>Given name <input name=\"givenName\" required /></label></p>" +
                "<p><label>Surname <input name=\"surname\" required /></label></p>" +
                "<p><label>Email <input name=\"email\" type=\"email\" required /></label></p>" +
                "<p><button type=\"submit\">Sign in</button></p></form></body></html>";
            return Content(html, "text/html");
        }

        [HttpPost]
        [ActionName("SignIn")]
        public async Task<IActionResult> SignInPost(string givenName, string surname, string email, string redirectUri = "/")
        {
            if (string.IsNullOrWhiteSpace(givenName) || string.IsNullOrWhiteSpace(surname) || string.IsNullOrWhiteSpace(email))
                return SignIn(redirectUri);

            // B2C gives each account a fixed object id; here it is made from the email.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()));
            var oid = new System.Guid(hash.Take(16).ToArray()).ToString();
            var identity = new ClaimsIdentity(new[]
            {
                new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", oid),
                new Claim(ClaimTypes.GivenName, givenName.Trim()),
                new Claim(ClaimTypes.Surname, surname.Trim()),
                new Claim("emails", email.Trim()),
                new Claim("name", givenName.Trim() + " " + surname.Trim()),
            }, "Cookies", "name", ClaimTypes.Role);
            await HttpContext.SignInAsync(new ClaimsPrincipal(identity));
            return LocalRedirect(Url.IsLocalUrl(redirectUri) ? redirectUri : "/");
        }

        [HttpGet]
        public new async Task<IActionResult> SignOut()
        {
            // Only the default scheme is signed out, then the user goes home; the library's action
            // also signs out of OpenID Connect and ends on its SignedOut page.
            await HttpContext.SignOutAsync();
            return LocalRedirect("/");
        }
    }
}
