/*
 * Covers the lookup tables through their pages: TableMstr rows that name a table and TableDtl rows
 * that hold its codes. Codes added to ItemTeam must reach the item add page's picker, but only
 * while they are active. Each step is checked against the database by Id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace CertAuthAdmin.Tests
{
    [Collection("site")]
    public class LookupTablePagesTests
    {
        private readonly SiteFixture site;

        public LookupTablePagesTests(SiteFixture site) => this.site = site;

        /// <summary>
        /// TableCode goes both as a plain field and in the URL's query string. The description is
        /// reused for both the short and the long text.
        /// </summary>
        private static Dictionary<string, string> Code(string code, string desc, string status) => new()
        {
            ["TableDtl.DetailCode"] = code, ["TableDtl.CodeDescShort"] = desc, ["TableDtl.CodeDescLong"] = desc,
            ["TableDtl.Status"] = status, ["TableCode"] = "ItemTeam"
        };

        [Fact]
        public async Task AddTableAndCodesEditThemAndOnlyActiveCodesAreOffered()
        {
            var client = site.Client();
            // The add form binds under the TblMstr prefix, while the edit form below binds under
            // TableMstr.
            var tables = await (await SiteFixture.PostForm(client, "/TableMstr/TableMstrAdd", new Dictionary<string, string>
            {
                ["TblMstr.TableCode"] = "Grade", ["TblMstr.TableDescShort"] = "Grade", ["TblMstr.TableDescLong"] = "Item grade", ["TblMstr.Status"] = "A"
            })).Content.ReadAsStringAsync();
            Assert.Contains("Item grade", tables);
            var id = site.Sql("SELECT Id FROM TableMstr WHERE TableCode = N'Grade'").ToString();
            await SiteFixture.PostForm(client, $"/TableMstr/TableMstrEdit?editID={id}", new Dictionary<string, string>
            {
                ["TableMstr.Id"] = id, ["TableMstr.TableCode"] = "Grade", ["TableMstr.TableDescShort"] = "Grading", ["TableMstr.Status"] = "A"
            });
            Assert.Equal("Grading", site.Sql("SELECT TableDescShort FROM TableMstr WHERE Id = @id", ("@id", id)));

            // A successful add returns the code list for that table.
            var codes = await (await SiteFixture.PostForm(client, "/TableDtl/AddTableDtl?TableCode=ItemTeam", Code("BOS", "Boston Bruins", "A"))).Content.ReadAsStringAsync();
            Assert.Contains("Boston Bruins", codes);
            await SiteFixture.PostForm(client, "/TableDtl/AddTableDtl?TableCode=ItemTeam", Code("OLD", "Old Timers", "I"));
            // The inactive code still appears on the table's own code list.
            Assert.Contains("Old Timers", await client.GetStringAsync("/TableDtl/TableDtlList?TableCode=ItemTeam"));
            // The item add page offers only the active code.
            var offered = await client.GetStringAsync("/Items/ItemAdd");
            Assert.Contains("Boston Bruins", offered);
            Assert.DoesNotContain("Old Timers", offered);

            var bos = site.Sql("SELECT Id FROM TableDtl WHERE DetailCode = N'BOS'").ToString();
            var edit = Code("BOS", "Boston", "A");
            edit["TableDtl.Id"] = bos;
            // The edit form also needs the row's Id and its table code under the TableDtl prefix.
            edit["TableDtl.TableCode"] = "ItemTeam";
            await SiteFixture.PostForm(client, $"/TableDtl/TableDtlEdit?editDtlID={bos}", edit);
            Assert.Equal("Boston", site.Sql("SELECT CodeDescShort FROM TableDtl WHERE Id = @id", ("@id", bos)));

            // The delete posts only the token, with the Id in the query string, and lands back on
            // the list where the other code remains.
            var back = await (await SiteFixture.PostForm(client, $"/TableDtl/TableDtlDelete?id={bos}", new Dictionary<string, string>())).Content.ReadAsStringAsync();
            Assert.Contains("Old Timers", back);
            Assert.Equal(0, site.Sql("SELECT COUNT(*) FROM TableDtl WHERE Id = @id", ("@id", bos)));
        }
    }
}
