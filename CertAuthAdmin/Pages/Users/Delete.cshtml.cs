/*
 * Confirms and deletes one user. GET loads the record by id for a confirmation page and returns
 * 404 when the id is absent or unknown. POST removes the record if it is found and then returns to
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using CertAuth.Data;
using CertAuth.Domain;

namespace CertAuthAdmin.Pages.Users
{
    public class DeleteModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        public DeleteModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Within this class, User means this entity, because the property hides the page model's
        /// signed-in principal of the same name.
        /// </summary>
        [BindProperty]
        public CertAuth.Domain.User User { get; set; }

        public async Task<IActionResult> OnGetAsync(string id)
        {
            if (id == null)
            {
                return NotFound();
            }

            User = await _context.Users.FirstOrDefaultAsync(m => m.UserID == id);

            if (User == null)
            {
                return NotFound();
            }
            return Page();
        }

        public async Task<IActionResult> OnPostAsync(string id)
        {
            if (id == null)
            {
                return NotFound();
            }

            // FindAsync looks up by primary key. A record that is already gone is skipped, and the
            // redirect still happens.
            User = await _context.Users.FindAsync(id);

            if (User != null)
            {
                _context.Users.Remove(User);
                await _context.SaveChangesAsync();
            }

            return RedirectToPage("./List");
        }
    }
}
