/*
 * Builds one shared environment for every class in the "site" collection. It starts a TdsServer
 * database from the schema script, then starts the site through WebApplicationFactory with its
 * connection string overridden. Tests reach the site through Client, the database through Sql, and
 * Razor forms through PostForm. Dispose stops the site before the database it uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using SqlServerStandIn;
using Xunit;

namespace CertAuthAdmin.Tests
{
    // The real site (Program/Startup) against the SQL Server stand-in loaded with db/CertAuth.sql.
    public class SiteFixture : IDisposable
    {
        public TdsServer Db { get; }
        public string ConnStr { get; }
        public WebApplicationFactory<Program> Factory { get; }

        public SiteFixture()
        {
            var dir = AppContext.BaseDirectory;
            // Walks up from the test binaries until a parent folder holds the script. If none
            // does, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "CertAuthAdmin", "db", "CertAuth.sql")))
                dir = Path.GetDirectoryName(dir);
            Db = TdsServer.Start(0, Path.Combine(dir, "CertAuthAdmin", "db", "CertAuth.sql"));
            // The port is whatever Db.Port reports after the start.
            ConnStr = $"Server=127.0.0.1,{Db.Port};Database=CertAuth;User ID=sa;Password=x;Encrypt=False;TrustServerCertificate=True";
            // The in-memory entry takes precedence over any configured value under the same key.
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
                b.ConfigureAppConfiguration((_, cfg) => cfg.AddInMemoryCollection(
                    new Dictionary<string, string> { ["ConnectionStrings:TESTGarneriaDB"] = ConnStr })));
            Factory.CreateClient(); // starts the site, which hands the connection string to Globals
        }

        /// <summary>
        /// Each call gives a new client with its own cookie store, which also follows redirects.
        /// </summary>
        public HttpClient Client() => Factory.CreateClient();

        // Runs SQL of the test's own; values go in as parameters.
        public object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            // Opens a new connection on each call. ExecuteScalar returns the first column of the
            // first row, or null when the statement returns no rows.
            using var conn = new SqlConnection(ConnStr);
            using var cmd = new SqlCommand(sql, conn);
            foreach (var (name, value) in parameters)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            conn.Open();
            return cmd.ExecuteScalar();
        }

        // Gets a page's form and posts it back with the antiforgery token and the given fields.
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string url, Dictionary<string, string> fields)
        {
            var page = await client.GetStringAsync(url);
            // The pattern requires the attributes to appear in exactly this order.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // Writes the token into the caller's dictionary, so a dictionary reused for a later
            // post gets the new token.
            fields["__RequestVerificationToken"] = token;
            return await client.PostAsync(url, new FormUrlEncodedContent(fields));
        }

        public void Dispose()
        {
            // The site goes first, while its database is still running.
            Factory.Dispose();
            Db.Dispose();
        }
    }

    /// <summary>
    /// Ties the fixture to the "site" collection, so all its classes share one instance and run one
    /// after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
