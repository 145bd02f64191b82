/*
 * Exercises the site's JSON API over HTTP the way a DevExtreme data grid does. Loads are GET
 * requests whose filter, sort, group and paging options travel as JSON in the query string. Edits
 * are form posts carrying a key field and a JSON values field. Each test creates its own rows,
 * reads them back through the grid endpoints or by direct SQL on the shared fixture's database,
 * and then deletes what it made. The Get and Send helpers assert success themselves, so a failing
 * call stops the test at the call and not at a later assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    // The API controllers as the DevExtreme client and the pages call them.
    [Collection("site")]
    public class ApiTests
    {
        /// <summary>
        /// Shared with every class in the "site" collection; used here for direct SQL checks
        /// against the same database the site writes to.
        /// </summary>
        private readonly SiteFixture site;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own client and cookies.
        /// </summary>
        private readonly HttpClient client;

        public ApiTests(SiteFixture site)
        {
            this.site = site;
            client = site.Client();
        }

        /// <summary>
        /// Asserts a 200 and returns the parsed root. Its shape depends on the endpoint: an object
        /// with data and totalCount for grid loads, a bare array for the GetAll-style lists, and a
        /// scalar for VerifyUserID.
        /// </summary>
        private async Task<JsonElement> Get(string url)
        {
            var response = await client.GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Builds the form body the grid's insert, update and remove calls send. The key goes
        /// through ToString, so numeric ids and string user IDs both work. The values object holds
        /// only the fields to change, which makes Put a partial update. On failure the assertion
        /// message is the response body.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string url, object key, object values)
        {
            var fields = new Dictionary<string, string>();
            // Post passes no key, because the server assigns it.
            if (key != null) fields["key"] = key.ToString();
            if (values != null) fields["values"] = JsonSerializer.Serialize(values);
            var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = new FormUrlEncodedContent(fields) });
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            return response;
        }

        /// <summary>
        /// Serializes to JSON and then percent-escapes it, so the brackets, quotes and commas of a
        /// filter array survive the query string.
        /// </summary>
        private static string Q(object o) => Uri.EscapeDataString(JsonSerializer.Serialize(o));

        [Fact]
        public async Task ItemsGridLoadsFiltersSortsPagesGroupsAndEdits()
        {
            // The rendered grid configuration must point at the same load URL the test calls next.
            Assert.Contains("\"loadUrl\":\"/api/Items/Get\"", await client.GetStringAsync("/Items/DEItemsList"));
            // All three names start with "Grid", so one startswith filter isolates them from rows
            // that other tests leave behind. NYY gets two items and TOR gets one.
            foreach (var (name, team) in new[] { ("Grid Bat", "NYY"), ("Grid Ball", "NYY"), ("Grid Jersey", "TOR") })
                await Send(HttpMethod.Post, "/api/Items/Post", null, new { ItemName = name, Team = team, Status = "A",
                    InitialDate = "2026-03-01T00:00:00", TimeStamp = "2026-03-01T00:00:00" });

            var gridFilter = Q(new object[] { "ItemName", "startswith", "Grid" });
            // Sorted descending by name, the order is Grid Jersey, Grid Bat, Grid Ball, so skip 1
            // and take 1 returns Grid Bat. totalCount counts all 3 filtered rows, not the one-row
            // page.
            var page = await Get($"/api/Items/Get?filter={gridFilter}&sort={Q(new[] { new { selector = "ItemName", desc = true } })}&skip=1&take=1&requireTotalCount=true");
            Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
            Assert.Equal("Grid Bat", page.GetProperty("data")[0].GetProperty("ItemName").GetString());

            // Grouping by Team with isExpanded false returns one row per group, holding its key
            // and count, instead of the items themselves.
            var groups = await Get($"/api/Items/Get?filter={gridFilter}&group={Q(new[] { new { selector = "Team", isExpanded = false } })}&requireGroupCount=true");
            var counts = groups.GetProperty("data").EnumerateArray().ToDictionary(g => g.GetProperty("key").GetString(), g => g.GetProperty("count").GetInt32());
            Assert.Equal(new Dictionary<string, int> { ["NYY"] = 2, ["TOR"] = 1 }, counts);

            // The compound filter is the array [condition, "and", condition]. A lowercase "bat"
            // must match "Grid Bat", and Single requires exactly one hit.
            var bat = await Get($"/api/Items/Get?filter={Q(new object[] { new object[] { "ItemName", "contains", "bat" }, "and", new object[] { "Team", "=", "NYY" } })}");
            var id = bat.GetProperty("data").EnumerateArray().Single().GetProperty("Id").GetInt32();
            // Only Description is sent, so the other columns must keep their values.
            await Send(HttpMethod.Put, "/api/Items/Put", id, new { Description = "Signed bat" });
            // Read straight from the table, so the check does not depend on the API's own read
            // path.
            Assert.Equal("Signed bat", site.Sql("SELECT Description FROM Items WHERE Id = @id", ("@id", id)));
            await Send(HttpMethod.Delete, "/api/Items/Delete", id, null);
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM Items WHERE Id = @id", ("@id", id)));

            // Grid Jersey is checked because Grid Bat has just been deleted. GetAll_WD returns a
            // bare array with descriptions joined in, so status A reads as "Active".
            var wd = await Get("/api/Items/GetAll_WD");
            Assert.Contains(wd.EnumerateArray(), r => r.GetProperty("ItemName").GetString() == "Grid Jersey" && r.GetProperty("StatusDesc").GetString() == "Active");
        }

        [Fact]
        public async Task CollectorsGridEditsAndListsACollectorsItems()
        {
            // The page's grid must post updates to the Put endpoint used below.
            Assert.Contains("\"updateUrl\":\"/api/Collectors/Put\"", await client.GetStringAsync("/Collectors/DECollectorsList"));
            // Unlike the Items endpoint, Collectors Post answers with the new Id as a bare JSON
            // number, which is read directly.
            var id = JsonDocument.Parse(await (await Send(HttpMethod.Post, "/api/Collectors/Post", null, new { CollectorFirstName = "Grace",
                CollectorLastName = "Hopper", DisplayName = true, Status = "A", TimeStamp = "2026-03-01T00:00:00" })).Content.ReadAsStringAsync()).RootElement.GetInt32();
            await Send(HttpMethod.Put, "/api/Collectors/Put", id, new { CollectorCity = "Arlington" });

            // A count of 1 assumes no other test leaves a collector in that city.
            var found = await Get($"/api/Collectors/Get?filter={Q(new object[] { "CollectorCity", "=", "Arlington" })}&requireTotalCount=true");
            Assert.Equal(1, found.GetProperty("totalCount").GetInt32());
            Assert.Contains((await Get("/api/Collectors/GetAll")).EnumerateArray(), c => c.GetProperty("Id").GetInt32() == id && c.GetProperty("DisplayName").GetBoolean());

            // The item goes in by SQL with only codes. OUTPUT INSERTED.Id makes Sql return its new
            // Id.
            var item = site.Sql("INSERT INTO Items (ItemName, ItemType, Category, InitialDate, Status, TimeStamp) OUTPUT INSERTED.Id VALUES (N'Cap', N'JRS', N'SPT', @ts, N'A', @ts)",
                ("@ts", DateTime.Now));
            site.Sql("INSERT INTO CollectorItems (CollectorID, ItemID, TimeStamp) VALUES (@c, @i, @ts)", ("@c", id), ("@i", item), ("@ts", DateTime.Now));
            // GetItem lists the items linked through CollectorItems, and the test expects type JRS
            // and category SPT to come back as "Jersey" and "Sports".
            var owned = (await Get($"/api/Collectors/GetItem?id={id}")).EnumerateArray().Single();
            Assert.Equal(("Cap", "Jersey", "Sports"), (owned.GetProperty("ItemName").GetString(), owned.GetProperty("ItemTypeDesc").GetString(), owned.GetProperty("CategoryDesc").GetString()));
            // Calls the same lookup through the data-access class in-process. This works because
            // starting the site gave that class its connection.
            Assert.Equal("Cap", new CertAuthAdmin.Models.CollectorItemsDA().GetItem(id).Single().ItemName);

            await Send(HttpMethod.Delete, "/api/Collectors/Delete", id, null);
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM Collectors WHERE Id = @id", ("@id", id)));
        }

        [Fact]
        public async Task UsersApiAddsFindsVerifiesChangesAndDeletes()
        {
            // Users are keyed by the UserID string, not by a numeric Id, and Put and Delete below
            // pass that string as the key.
            await Send(HttpMethod.Post, "/api/Users/Post", null, new { UserID = "api@example.com", FirstName = "Alan", LastName = "Turing",
                UserType = "Usr", Passphrase = "open sesame", Status = "A", TimeStamp = "2026-03-01T00:00:00" });
            await Send(HttpMethod.Put, "/api/Users/Put", "api@example.com", new { FirstName = "Alan M." });

            // The @ in the user ID is percent-encoded as %40 in the query string.
            var byId = (await Get("/api/Users/GetByUserID?UID=api%40example.com")).EnumerateArray().Single();
            Assert.Equal("Alan M.", byId.GetProperty("FirstName").GetString());
            var grid = await Get($"/api/Users/Get?filter={Q(new object[] { "LastName", "=", "Turing" })}");
            Assert.Single(grid.GetProperty("data").EnumerateArray());
            // The passphrase must be absent from both the single-user lookup and the grid rows.
            Assert.False(byId.TryGetProperty("Passphrase", out _));
            Assert.False(grid.GetProperty("data")[0].TryGetProperty("Passphrase", out _));
            // VerifyUserID answers a JSON true when the user exists, and otherwise a JSON string
            // message, so one endpoint returns two JSON kinds.
            Assert.True((await Get("/api/Users/VerifyUserID?UserID=api%40example.com")).GetBoolean());
            Assert.Equal("User nobody@example.com does not exist.", (await Get("/api/Users/VerifyUserID?UserID=nobody%40example.com")).GetString());

            await Send(HttpMethod.Delete, "/api/Users/Delete", "api@example.com", null);
            // After the delete, the lookup returns an empty array rather than an error.
            Assert.Empty((await Get("/api/Users/GetByUserID?UID=api%40example.com")).EnumerateArray());
        }

        [Fact]
        public async Task VendorApiAddsListsWithDescriptionsChangesAndDeletes()
        {
            await Send(HttpMethod.Post, "/api/VendorMstr/Post", null, new { VendorId = "V-API", VendorName = "Api Sports", VendorCountry = "CA",
                CreditLimit = 1500.5, CreditRating = "A", Status = "A", TimeStamp = "2026-03-01T00:00:00" });
            // Edits take the numeric Id, so it is found by filtering on the VendorId code the test
            // chose.
            var id = (await Get($"/api/VendorMstr/Get?filter={Q(new object[] { "VendorId", "=", "V-API" })}")).GetProperty("data")[0].GetProperty("Id").GetInt32();
            await Send(HttpMethod.Put, "/api/VendorMstr/Put", id, new { VendorCity = "Toronto" });

            // Single with a predicate tolerates other tests' vendors in the list. The row must
            // carry the joined descriptions, CA as "Canada" and rating A as "Excellent", and keep
            // the credit limit exactly at 1500.5.
            var row = (await Get("/api/VendorMstr/GetAll_WD")).EnumerateArray().Single(v => v.GetProperty("Id").GetInt32() == id);
            Assert.Equal(("Toronto", "Canada", "Excellent", 1500.5m),
                (row.GetProperty("VendorCity").GetString(), row.GetProperty("CountryDesc").GetString(), row.GetProperty("CreditRatingDesc").GetString(), row.GetProperty("CreditLimit").GetDecimal()));

            await Send(HttpMethod.Delete, "/api/VendorMstr/Delete", id, null);
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM VendorMstr WHERE Id = @id", ("@id", id)));
        }
    }
}
