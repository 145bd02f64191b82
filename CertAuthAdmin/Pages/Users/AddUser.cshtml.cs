/*
 * Creates a user record from a bound form. GET fills four dropdowns from lookup tables. POST flags
 * a duplicate UserID; if validation then fails, it reloads the lists and redisplays the form.
 * Otherwise it inserts the record and goes to the user list. The lists must be rebuilt on every
 * redisplay because SelectList properties are not posted back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;

using Microsoft.EntityFrameworkCore;
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;

namespace CertAuthAdmin.Pages.Users
{
    public class AddUserModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;

        [BindProperty]
        public CertAuth.Domain.User user { get; set; }
        public List<CertAuth.Domain.TableDtl> tblDtl { get; set; }

        public SelectList slUserType { get; set; }
        public SelectList slOrganizations { get; set; }
        public SelectList slEmpSecuity { get; set; }
        public SelectList slStatus { get; set; }

        public AddUserModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        public async Task OnGetAsync()
        {
            LoadLists();
        }

        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://aka.ms/RazorPagesCRUD.
        public async Task<IActionResult> OnPostAsync()
        {
            if (UserExists(user.UserID))
            {
                // The key matches the bound property's prefix, so the message shows beside the
                // UserID field; it also makes ModelState invalid in the check below.
                ModelState.AddModelError("user.UserID",
                "This User Id has already been used.");
            }
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }
            // Set on the server because the form does not supply it.
            user.TimeStamp = DateTime.Now;
            // Marking the attached entity Added makes SaveChangesAsync issue an insert.
            _context.Attach(user).State = EntityState.Added;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A record that appeared meanwhile becomes a 400 response; any other concurrency
                // failure propagates.
                if (UserExists(user.UserID))
                {
                    return BadRequest();
                }
                else
                {
                    throw;
                }
            }

            return RedirectToPage("./UsersList");
        }

        private bool UserExists(string id)
        {
            return _context.Users.Any(e => e.UserID == id);
        }

        private void LoadLists()
        {
            // Only active ("A") rows are offered, and no item is preselected.
            Boolean selectElm = false;

            slStatus = new SelectList(
                       this.TDCtrlr.GetSlctItms("Status", "A", selectElm, ""), "Value", "Text");

            slUserType = new SelectList(
                      this.TDCtrlr.GetSlctItms("UserType", "A", selectElm, ""), "Value", "Text");

            slOrganizations = new SelectList(
                     this.TDCtrlr.GetSlctItms("Organization", "A", selectElm, ""), "Value", "Text");

            slEmpSecuity = new SelectList(
                     this.TDCtrlr.GetSlctItms("EmpSecurity", "A", selectElm, ""), "Value", "Text");

        }
    }
}
