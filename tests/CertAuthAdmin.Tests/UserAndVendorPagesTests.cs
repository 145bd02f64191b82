/*
 * Drives the user and vendor admin pages end to end through a shared site fixture. Each test posts
 * forms with an HTTP client, reads the returned HTML, and checks the database directly with SQL.
 * All tests in the "site" collection share one fixture, so each test uses its own user and vendor
 * IDs to keep rows apart. The user tests cover adding, refusing a duplicate, editing and deleting.
 * The vendor tests check that a vendor is linked to an existing portal user, and that an unknown
 * user blocks both add and edit without writing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    [Collection("site")]
    public class UserAndVendorPagesTests
    {
        private readonly SiteFixture site;

        public UserAndVendorPagesTests(SiteFixture site) => this.site = site;

        /// <summary>
        /// Builds the form fields the user pages bind under the "user." prefix. Only the ID and
        /// first name vary, so each test can pick its own ID.
        /// </summary>
        private static Dictionary<string, string> NewUser(string id, string first) => new()
        {
            ["user.UserID"] = id, ["user.FirstName"] = first, ["user.LastName"] = "Page", ["user.UserType"] = "Usr",
            ["user.OrganizationID"] = "HQ", ["user.EmployeeSecurity"] = "0050", ["user.Status"] = "A"
        };

        [Fact]
        public async Task AddUserIsListedWithDescriptionsAndARepeatedIDIsRefused()
        {
            var client = site.Client();
            // AddUser answers with the user list, so the response body is checked directly. It
            // must show the text "Editor" as well as the raw codes that were posted.
            var list = await (await SiteFixture.PostForm(client, "/Users/AddUser", NewUser("page@example.com", "Pat"))).Content.ReadAsStringAsync();
            Assert.Contains("page@example.com", list);
            Assert.Contains("Editor", list);
            Assert.Contains("page@example.com", await client.GetStringAsync("/Users/List"));

            // Posting the same UserID again must return the duplicate message instead of adding a
            // second row.
            var again = await (await SiteFixture.PostForm(client, "/Users/AddUser", NewUser("page@example.com", "Pat"))).Content.ReadAsStringAsync();
            Assert.Contains("This User Id has already been used.", again);
        }

        [Fact]
        public async Task EditUserChangesTheNameAndKeepsWhatTheFormDoesNotShow()
        {
            var client = site.Client();
            await SiteFixture.PostForm(client, "/Users/AddUser", NewUser("edit@example.com", "Eve"));
            // OID is set directly in the database because the form never sets it. The test then
            // checks that the edit keeps it.
            site.Sql("UPDATE Users SET OID = N'oid-1' WHERE UserID = N'edit@example.com'");

            var form = await client.GetStringAsync("/Users/Edit?editID=edit%40example.com");
            var fields = NewUser("edit@example.com", "Evelyn");
            // Reads the OID from the value rendered on the edit form, as a browser would, so the
            // post sends it back unchanged.
            fields["user.OID"] = System.Text.RegularExpressions.Regex.Match(form, "name=\"user.OID\" value=\"([^\"]*)\"").Groups[1].Value;
            fields["user.VendorKey"] = "0";
            await SiteFixture.PostForm(client, "/Users/Edit?editID=edit%40example.com", fields);

            Assert.Equal("Evelyn", site.Sql("SELECT FirstName FROM Users WHERE UserID = N'edit@example.com'"));
            Assert.Equal("oid-1", site.Sql("SELECT OID FROM Users WHERE UserID = N'edit@example.com'"));
        }

        [Fact]
        public async Task DeleteUserRemovesTheRow()
        {
            var client = site.Client();
            await SiteFixture.PostForm(client, "/Users/AddUser", NewUser("gone@example.com", "Gil"));
            // The GET only shows a confirmation page naming the user. The empty POST that follows
            // does the delete.
            Assert.Contains("gone@example.com", await client.GetStringAsync("/Users/Delete?id=gone%40example.com"));
            await SiteFixture.PostForm(client, "/Users/Delete?id=gone%40example.com", new Dictionary<string, string>());
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM Users WHERE UserID = N'gone@example.com'"));
        }

        [Fact]
        public async Task AddVendorLinksThePortalUserAndEditVendorSaves()
        {
            var client = site.Client();
            await SiteFixture.PostForm(client, "/Users/AddUser", NewUser("vendor@example.com", "Vic"));
            var vendor = new Dictionary<string, string>
            {
                ["VendorMstr.VendorId"] = "V-PAGE", ["VendorMstr.VendorName"] = "Page Sports", ["VendorMstr.VendorState_Province"] = "ON",
                ["VendorMstr.VendorCountry"] = "CA", ["VendorMstr.CreditLimit"] = "2500", ["VendorMstr.CreditRating"] = "B",
                ["VendorMstr.Status"] = "A", ["UserID"] = "vendor@example.com"
            };
            var list = await (await SiteFixture.PostForm(client, "/VendorMstr/AddVendor", vendor)).Content.ReadAsStringAsync();
            Assert.Contains("Page Sports", list);
            // "Ontario" is expected even though "ON" was posted, so the list must show a
            // description rather than the code.
            Assert.Contains("Ontario", list);
            var id = Convert.ToInt32(site.Sql("SELECT Id FROM VendorMstr WHERE VendorId = N'V-PAGE'"));
            // The user was added as "Usr", so this match proves that adding the vendor switched
            // the user to "Vndr" and stored the vendor's Id as its VendorKey.
            Assert.Equal(id, site.Sql("SELECT VendorKey FROM Users WHERE UserID = N'vendor@example.com' AND UserType = N'Vndr'"));

            // The edit sends the vendor Id both in the query string and in the posted fields.
            vendor["VendorMstr.Id"] = id.ToString();
            vendor["VendorMstr.VendorName"] = "Page Sports Ltd";
            await SiteFixture.PostForm(client, $"/VendorMstr/VendorEdit?editID={id}", vendor);
            Assert.Equal("Page Sports Ltd", site.Sql("SELECT VendorName FROM VendorMstr WHERE Id = @id", ("@id", id)));
        }

        [Fact]
        public async Task VendorPagesRefuseAPortalUserThatDoesNotExist()
        {
            var client = site.Client();
            var vendor = new Dictionary<string, string>
            {
                ["VendorMstr.VendorId"] = "V-NONE", ["VendorMstr.VendorName"] = "No User Sports", ["VendorMstr.Status"] = "A", ["UserID"] = "nobody@example.com"
            };
            Assert.Contains("User nobody@example.com does not exist.", await (await SiteFixture.PostForm(client, "/VendorMstr/AddVendor", vendor)).Content.ReadAsStringAsync());
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM VendorMstr WHERE VendorId = N'V-NONE'"));

            // Inserts the vendor row directly, bypassing the page's user check, so the edit path
            // can be tested with the same missing user.
            var id = site.Sql("INSERT INTO VendorMstr (VendorId, VendorName, Status, TimeStamp) OUTPUT INSERTED.Id VALUES (N'V-NONE', N'No User Sports', N'A', @ts)", ("@ts", DateTime.Now));
            vendor["VendorMstr.Id"] = id.ToString();
            vendor["VendorMstr.VendorName"] = "Renamed";
            Assert.Contains("User nobody@example.com does not exist.", await (await SiteFixture.PostForm(client, $"/VendorMstr/VendorEdit?editID={id}", vendor)).Content.ReadAsStringAsync());
            // The name must be unchanged, which shows the refused edit saved nothing.
            Assert.Equal("No User Sports", site.Sql("SELECT VendorName FROM VendorMstr WHERE Id = @id", ("@id", id)));
        }
    }
}
