/*
 * Posts name and email fields to the sign-in endpoint. A first sign-in must create exactly one
 * active Users row with type Usr and security 0010. A repeat sign-in must find that row instead of
 * adding another.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    [Collection("site")]
    public class SignInTests
    {
        private readonly SiteFixture site;

        public SignInTests(SiteFixture site) => this.site = site;

        private static Task<HttpResponseMessage> SignIn(HttpClient client, string email) =>
            client.PostAsync("/MicrosoftIdentity/Account/SignIn", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["givenName"] = "Ada", ["surname"] = "Lovelace", ["email"] = email
            }));

        [Fact]
        public async Task FirstSignInRegistersTheUserAndTheSecondFindsIt()
        {
            var client = site.Client();
            // The client follows the redirect, so the body is the home page, which must show the
            // full name and the security code.
            var home = await (await SignIn(client, "ada@example.com")).Content.ReadAsStringAsync();
            Assert.Contains("Ada Lovelace", home);
            Assert.Contains("0010", home);
            Assert.Equal(1, site.Sql("SELECT COUNT(*) FROM Users WHERE UserID = @id AND UserType = N'Usr' AND EmployeeSecurity = N'0010' AND Status = N'A'",
                ("@id", "ada@example.com")));

            // A fresh client carries no cookie from the first sign-in, so the user lookup runs
            // again.
            await SignIn(site.Client(), "ada@example.com");
            Assert.Equal(1, site.Sql("SELECT COUNT(*) FROM Users WHERE UserID = @id", ("@id", "ada@example.com")));
        }

        [Fact]
        public async Task SignedOutHomeInvitesToSignIn()
        {
            // An anonymous home page must link to the sign-in endpoint.
            var html = await site.Client().GetStringAsync("/");
            Assert.Contains("/MicrosoftIdentity/Account/SignIn", html);
        }
    }
}
