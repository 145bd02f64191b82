/*
 * Checks that the error and privacy pages render for a fresh client. GetStringAsync throws on any
 * non-success status, so a failed page fails the test.
 */
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    [Collection("site")]
    public class ErrorPageTests
    {
        private readonly SiteFixture site;

        public ErrorPageTests(SiteFixture site) => this.site = site;

        [Fact]
        public async Task ErrorPageShowsTheRequestId()
        {
            var html = await site.Client().GetStringAsync("/Error");
            Assert.Contains("Request ID:", html);
        }

        [Fact]
        public async Task PrivacyPageOpens()
        {
            var html = await site.Client().GetStringAsync("/Privacy");
            Assert.Contains("Privacy", html);
        }
    }
}
