/*
 * Razor Pages model that loads one Items record for display, chosen by the route id or, when that
 * is absent, a nonzero editID query value. There is no POST handler here, and if neither value is
 * given or no row matches, Items is null.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Controllers;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Items
{
    public class ItemsPhotoAddModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        public ItemsPhotoAddModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        [BindProperty]
        public CertAuth.Domain.Items Items { get; set; }
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        public async Task<IActionResult> OnGetAsync(int? id)
        {

            if (id == null && editID != 0) { id = editID; };
            Items = await _context.Items.FirstOrDefaultAsync(m => m.Id == id);

            return Page();
        }
    }
}
