/*
 * Razor Pages model whose POST handler binds no input and completes at once, reading, saving and
 * returning nothing.
 */
using System.Threading.Tasks;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace CertAuthAdmin.Pages.VendorMstr
{
    public class AddVendor : PageModel
    {
        public async Task OnPost()
        {
        }
    }
}
