/*
 * Registers services and builds the request pipeline. Services include Azure AD B2C OpenID Connect
 * sign-in with cookie sessions, controllers with the identity UI, and Razor Pages whose JSON keeps
 * property names as declared. A scoped EF context connects to SQL Server. The same connection
 * string is copied into Globals.connStr for code that does not use dependency injection.
 */
using System; // Action used
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CertAuth.Data;
using System.Text.Json; //Added - Naming Properties
// Admin
using Microsoft.Identity.Web;
using Microsoft.Identity.Web.UI; // ".Web.UI" added for AddMicrosoftIdentityUI
using Microsoft.Extensions.Options; // " .Configure<>" AzureADB2C - added
using Microsoft.AspNetCore.Authentication.OpenIdConnect;

namespace CertAuthAdmin
{
    public class Startup
    {
        public IConfiguration Configuration { get; }

        public Startup( IConfiguration configuration )
        {
            Configuration = configuration;
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddOptions();

            // .Configure<> & AzureADB2C - added
            services.Configure<OpenIdConnectOptions>(Configuration.GetSection("AzureAdB2C"));

            // Reads the "AzureAdB2C" configuration section, using OpenIdConnect as the challenge
            // scheme and Cookies as the sign-in scheme.
            services.AddSignIn(Configuration, "AzureAdB2C",
                  "OpenIdConnect", "Cookies");
            services.AddControllersWithViews().AddMicrosoftIdentityUI();
            // Admin - End

            services.AddRazorPages().AddJsonOptions(options =>
                options.JsonSerializerOptions.PropertyNamingPolicy = null);

        services.AddMvc();

            // Scoped lifetimes for the context and its options give each request its own context
            // instance.
            services.AddDbContext<CertAuthContext>(opt => 
            opt.UseSqlServer(Configuration.GetConnectionString("TESTGarneriaDB"))
            .EnableSensitiveDataLogging(true), //true - Development only
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped
            );


            Globals.connStr = Configuration.GetConnectionString("TESTGarneriaDB");

        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure( IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Outside development, unhandled exceptions re-execute the /Error page, and HSTS
            // headers are sent.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();
            app.UseCookiePolicy();

            // Order matters: routing comes before authentication and authorization so both see the
            // selected endpoint, and endpoints run only after both have run.
            app.UseRouting();
            app.UseAuthentication(); // Added for Admin
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapRazorPages();
            });


        }
    }
}
