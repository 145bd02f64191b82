/*
 * Checks the data rules directly through the program's data-access classes, without HTTP. Those
 * classes only work because the shared fixture started the site, which gave them their connection.
 * Each test uses keys of its own, so its rows don't collide with other tests' rows in the shared
 * database.
 */
using System;
using System.Linq;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Xunit;

namespace CertAuthAdmin.Tests
{
    // The rules the jobs rest on, through the program's data-access classes and the stored procedures.
    [Collection("site")]
    public class DataRulesTests
    {
        private readonly SiteFixture site;

        public DataRulesTests(SiteFixture site) => this.site = site;

        [Fact]
        public void InsertUserCountsOneRowAndRefusesTheSameUserID()
        {
            // The test expects GetAll_WD to describe type Usr as "User" and security 0010 as
            // "Contributor".
            var user = new User { UserID = "rules@example.com", OID = "oid", FirstName = "Rule", LastName = "Maker",
                UserType = "Usr", EmployeeSecurity = "0010", Status = "A", TimeStamp = DateTime.Now };
            var da = new UsersDA();
            Assert.True(da.InsertUser(user));
            // A second insert with the same UserID reports failure through the false return value,
            // not through an exception.
            Assert.False(da.InsertUser(user));

            var row = da.GetAll_WD().Single(u => u.UserID == "rules@example.com");
            Assert.Equal(("User", "Contributor", "Active"), (row.UsrTypeDesc, row.SecurityDesc, row.StatusDesc));
        }

        [Fact]
        public void AllStatusesOnlyWhenAskedForAll()
        {
            // An inactive (status I) country code, inserted by SQL so the filters below have
            // something to exclude.
            site.Sql("INSERT INTO TableDtl (TableCode, DetailCode, CodeDescShort, Status, TimeStamp) VALUES (N'Cntry', N'MX', N'Mexico', N'I', @ts)",
                ("@ts", DateTime.Now));
            var da = new TableDtlDA();
            // With status "A" the list holds only active detail codes, so MX must be missing.
            Assert.DoesNotContain("MX", da.GetByTableCode("Cntry", "A"));
            // "All" returns every status, and the row carries the joined "Inactive" description.
            Assert.Equal("Inactive", da.GetRecrdByTableCodeWD("Cntry", "All").Single(d => d.DetailCode == "MX").StatusDesc);
        }

        [Fact]
        public void TagInsertRefusesADuplicateAndAnAssignedTagIsNotOffered()
        {
            var da = new RFIDTagMstrDA(null);
            var tag = new RFIDTagMstr { TagUID = "RULES-1", TagSignature = "sig", SoldToVendorKey = 0, Status = "A", TimeStamp = DateTime.Now };
            Assert.True(da.InsertTagMstr(tag));
            Assert.False(da.InsertTagMstr(tag));
            // A second tag with no vendor key, which stays unassigned as the control case.
            Assert.True(da.InsertTagMstr(new RFIDTagMstr { TagUID = "RULES-2", TagSignature = "sig", Status = "A", TimeStamp = DateTime.Now }));

            // The tag is listed as unassigned before any item uses it. Its Id then becomes the
            // RFIDKey of a new item.
            var held = da.GetUnAssigneds().Single(t => t.TagUID == "RULES-1");
            site.Sql("INSERT INTO Items (ItemName, InitialDate, RFIDKey, Status, TimeStamp) VALUES (N'Held', @ts, @tag, N'A', @ts)",
                ("@ts", DateTime.Now), ("@tag", held.Id));
            // GetSlctItms offers tags by their UID in Text. Once an Items row points at a tag,
            // that tag drops out.
            var offered = da.GetSlctItms().Select(i => i.Text).ToList();
            Assert.DoesNotContain("RULES-1", offered);
            Assert.Contains("RULES-2", offered);
        }
    }
}
