namespace CertAuthAdmin.Pages.Collectors
{
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using AuthCertificateDomain.Database;
    using AuthData.Auth;
    using AuthData.AuthenticationDb;
    using AuthData.Database;
    using AuthData.DbContext;
    using CertAuthAdmin.AreasAuth.Pages.AccountAuth;
    using CertAuthAdmin.Pages.Customers;
    using CertAuthAdmin.Pages.Requests;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Configuration;
    using UIAPI.Response;
    using UIBaseAPI.Controllers;

    public class CollectorsEditModel : UIBasePageModel
    {
        private string jsonData;

        public CollectorsEditModel(UserManager<AuthenticationUser> userManager, AccessManagmentContext context, IConfiguration config)
       : base(userManager, context, config)
        {
        }

        [BindProperty]
        public Collectors? CollectorsEditData { get; set; }

        /// <summary>
        /// data must be a JSON-serialized Collectors; an empty value, or JSON that deserializes to
        /// null, ends in 404.
        /// </summary>
        public IActionResult OnGet(string? data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                this.jsonData = data ?? "";
                this.CollectorsEditData = Newtonsoft.Json.JsonConvert.DeserializeObject<Collectors?>(this.jsonData);
                if (this.CollectorsEditData != null)
                {
                    // Only the ID from the caller's JSON is used; every other field shown comes
                    // from the service's copy.
                    this.scriptsUIClient.GetCollector((int)this.CollectorsEditData.ID);
                    if (this.scriptsUIClient.CollectorResponse != null)
                    {
                        this.CollectorsEditData = this.scriptsUIClient.CollectorResponse;
                        return this.Page();
                    }
                    else
                    {
                        // The service's error text and status are kept on the model before
                        // answering 404.
                        ErrorMessage = this.scriptsUIClient.ErrorMessage;
                        HttpStatusCode = this.scriptsUIClient.HttpStatusCode;
                        return this.NotFound(new { message = this.scriptsUIClient.ErrorMessage });
                    }
                }
                else
                {
                    return this.NotFound(new { message = "Bad Data from Caller" });
                }
            }
            else
            {
                return this.NotFound(new { message = "Bad Data from Caller" });
            }
        }

        public IActionResult OnPost()
        {
            // CollectorsEditData is bound from the posted form; the hidden ID input carries the
            // record's ID across the round trip.
            this.scriptsUIClient.UpdateCollector(this.CollectorsEditData);

            if (this.scriptsUIClient.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                string ret = string.Empty;
                if (this.CollectorsEditData != null)
                {
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(this.CollectorsEditData);
                }
                if (this.CollectorsEditData != null)
                {
                    // Redirects back to this page with the saved record as JSON, so OnGet reloads
                    // it from the service instead of re-rendering the posted values.
                    return this.RedirectToPage("/Collectors/CollectorsEdit", new
                    {
                        data = ret,
                    });
                }
                else
                {
                    return this.NotFound(new { message = this.scriptsUIClient.ErrorMessage });
                }
            }
            else
            {
                return this.Unauthorized(new { data = this.scriptsUIClient.ErrorMessage });
            }
        }
    }
}
