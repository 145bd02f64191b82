/*
 * Drives the RFID tag, item and collector Razor pages as a browser would. Every post goes through
 * SiteFixture.PostForm, which first loads the page to pick up its antiforgery token. Field names
 * carry the bound property's prefix (RFIDTagMstr., Items., Collectors.) so model binding fills the
 * page's object. Prerequisite rows, such as vendors, items and collector links, go in by direct
 * SQL. Results are checked both in the HTML that comes back and in the tables.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    // RFID tags, items and collectors through their pages.
    [Collection("site")]
    public class InventoryPagesTests
    {
        private readonly SiteFixture site;

        public InventoryPagesTests(SiteFixture site) => this.site = site;

        /// <summary>
        /// Inserts a minimal active vendor and returns its new Id. Convert is needed because Sql
        /// returns an object.
        /// </summary>
        private int Vendor(string name) => Convert.ToInt32(site.Sql(
            "INSERT INTO VendorMstr (VendorName, CreditLimit, Status, TimeStamp) OUTPUT INSERTED.Id VALUES (@n, 0, N'A', @ts)",
            ("@n", name), ("@ts", DateTime.Now)));

        /// <summary>
        /// Returns a new dictionary on each call, because PostForm writes the token into the
        /// dictionary it is given.
        /// </summary>
        private static Dictionary<string, string> Tag(string uid, int vendor) => new()
        {
            ["RFIDTagMstr.TagUID"] = uid, ["RFIDTagMstr.TagSignature"] = "sig", ["RFIDTagMstr.SoldToVendorKey"] = vendor.ToString(),
            ["RFIDTagMstr.Status"] = "A"
        };

        [Fact]
        public async Task AddTagRefusesTheSameUIDAndEditChangesItsVendor()
        {
            var client = site.Client();
            int first = Vendor("Tag Vendor One"), second = Vendor("Tag Vendor Two");
            // The client follows the redirect after a successful add, so the body is the tag list.
            // That list shows the vendor's name, not its key.
            var list = await (await SiteFixture.PostForm(client, "/RFIDTagMaster/AddRFIDTag", Tag("TAG-PAGE", first))).Content.ReadAsStringAsync();
            Assert.Contains("TAG-PAGE", list);
            Assert.Contains("Tag Vendor One", list);
            // A repeated UID re-renders the form with the page's duplicate message instead of
            // adding a row.
            var again = await (await SiteFixture.PostForm(client, "/RFIDTagMaster/AddRFIDTag", Tag("TAG-PAGE", first))).Content.ReadAsStringAsync();
            Assert.Contains("This RFID Tag has already exists.", again);

            // RFIDTagMstr.SoldToVendorKey still holds the first vendor. The change travels in
            // TempVendr, and the assertion below proves that field is what gets saved.
            var edit = Tag("TAG-PAGE", first);
            // The edit form needs the row's Id, which only the database knows.
            edit["RFIDTagMstr.Id"] = site.Sql("SELECT Id FROM RFIDTagMstr WHERE TagUID = N'TAG-PAGE'").ToString();
            edit["TempVendr"] = second.ToString();
            await SiteFixture.PostForm(client, "/RFIDTagMaster/EditRFIDTag?TUID=TAG-PAGE", edit);
            Assert.Equal(second, site.Sql("SELECT SoldToVendorKey FROM RFIDTagMstr WHERE TagUID = N'TAG-PAGE'"));
        }

        [Fact]
        public async Task AddItemWithATagListsItAndTheTagIsNoLongerOffered()
        {
            var client = site.Client();
            int vendor = Vendor("Item Vendor");
            await SiteFixture.PostForm(client, "/RFIDTagMaster/AddRFIDTag", Tag("TAG-ITEM", vendor));
            var tag = site.Sql("SELECT Id FROM RFIDTagMstr WHERE TagUID = N'TAG-ITEM'").ToString();
            // Before use, the new tag appears in the add page's tag picker.
            Assert.Contains("TAG-ITEM", await client.GetStringAsync("/Items/ItemAdd"));

            var item = new Dictionary<string, string>
            {
                ["Items.ItemName"] = "Signed Puck", ["Items.ItemType"] = "BAL", ["Items.Team"] = "TOR", ["Items.InitialDate"] = "2026-02-01",
                ["Items.InitialVendorKey"] = vendor.ToString(), ["Items.RFIDKey"] = tag, ["Items.Status"] = "A"
            };
            // The list that comes back must show the tag UID and the vendor name for the new item.
            var list = await (await SiteFixture.PostForm(client, "/Items/ItemAdd", item)).Content.ReadAsStringAsync();
            Assert.Contains("Signed Puck", list);
            Assert.Contains("TAG-ITEM", list);
            Assert.Contains("Item Vendor", list);
            // Once an item holds the tag, the add page no longer offers it.
            Assert.DoesNotContain("TAG-ITEM", await client.GetStringAsync("/Items/ItemAdd"));

            var id = site.Sql("SELECT Id FROM Items WHERE ItemName = N'Signed Puck'").ToString();
            // The edit page must still show the item's own tag, even though it is assigned.
            Assert.Contains("TAG-ITEM", await client.GetStringAsync($"/Items/ItemsEdit?editID={id}"));
            item["Items.Id"] = id;
            item["Items.ItemName"] = "Signed Game Puck";
            await SiteFixture.PostForm(client, $"/Items/ItemsEdit?editID={id}", item);
            // Renaming the item must keep its RFIDKey unchanged.
            Assert.Equal(tag, site.Sql("SELECT RFIDKey FROM Items WHERE ItemName = N'Signed Game Puck'").ToString());
            Assert.Contains("Signed Game Puck", await client.GetStringAsync($"/Items/ItemsPhotoAdd?editID={id}"));
        }

        [Fact]
        public async Task AddCollectorEditItAndListItsItems()
        {
            var client = site.Client();
            var collector = new Dictionary<string, string>
            {
                ["Collectors.CollectorFirstName"] = "Cora", ["Collectors.CollectorLastName"] = "Keeper", ["Collectors.CollectorCity"] = "Dallas",
                ["Collectors.CollectorProvince"] = "TX", ["Collectors.CollectorCountry"] = "US", ["Collectors.Status"] = "A"
            };
            Assert.Contains("Keeper", await (await SiteFixture.PostForm(client, "/Collectors/CollectorsAdd", collector)).Content.ReadAsStringAsync());

            // The city is edited by Id, which is taken from the row the add created.
            var id = Convert.ToInt32(site.Sql("SELECT Id FROM Collectors WHERE CollectorLastName = N'Keeper'"));
            collector["Collectors.Id"] = id.ToString();
            collector["Collectors.CollectorCity"] = "Austin";
            await SiteFixture.PostForm(client, $"/Collectors/CollectorsEdit?editID={id}", collector);
            Assert.Equal("Austin", site.Sql("SELECT CollectorCity FROM Collectors WHERE Id = @id", ("@id", id)));

            // SubCategory HCK is expected to show on the collector's item list as "Hockey".
            var item = site.Sql("INSERT INTO Items (ItemName, ItemSubType, SubCategory, InitialDate, Status, TimeStamp) OUTPUT INSERTED.Id VALUES (N'Kept Card', N'SG', N'HCK', @ts, N'A', @ts)",
                ("@ts", DateTime.Now));
            site.Sql("INSERT INTO CollectorItems (CollectorID, ItemID, TimeStamp) VALUES (@c, @i, @ts)", ("@c", id), ("@i", item), ("@ts", DateTime.Now));
            var items = await client.GetStringAsync($"/CollectorItemsList/CollectorItems_List?editID={id}");
            Assert.Contains("Kept Card", items);
            Assert.Contains("Hockey", items);
        }
    }
}
