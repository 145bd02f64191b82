/*
 * Edits one User record looked up by its string UserID. GET takes the id from the route or the
 * bound editID, loads the user and, only when found, builds the status, user type, organization
 * and employee security drop-downs from TableDtlDA. POST redisplays with rebuilt lists on
 * validation errors. Otherwise it stamps the user, attaches it as modified, saves and returns to
 * UsersList.
 */
using CertAuth.Data;
using CertAuth.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using CertAuthAdmin.Models;
using Newtonsoft.Json;
using System.Text.Json;

namespace CertAuthAdmin.Pages.Users
{
    public class EditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        public EditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        [BindProperty]
        public User user { get; set; }

        /// <summary>
        /// editID is a string, so an absent value is null rather than 0 as on the int-keyed edit
        /// pages.
        /// </summary>
        [BindProperty(Name = "editID", SupportsGet = true)]
        public string editID { get; set; }
        public List<CertAuth.Domain.TableDtl> tblDtl { get; set; }

        public SelectList slUserType { get; set; }
        public List<SelectListItem> sliUType { get; set; }

        public SelectList slOrganizations { get; set; }
        public List<SelectListItem> sliOrg { get; set; }

        public SelectList slEmpSecuity { get; set; }
        public List<SelectListItem> sliEmpSec { get; set; }

        public SelectList slStatus { get; set; }
        public List<SelectListItem> sliStatus { get; set; }

        public async Task<IActionResult> OnGetAsync(string id)
        {
            if (id == null && editID != null)
            {
                id = editID;
            }
                user = await _context.Users
                .FirstOrDefaultAsync(m => m.UserID == id);

            // When no user matches, the page renders with user null and none of the lists built.
            if (user != null)
            {
                LoadLists();
            }
            return Page();

        }

        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://aka.ms/RazorPagesCRUD.
        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }

            user.TimeStamp = DateTime.Now;

            // Attach with state Modified writes every mapped column from the posted user, so
            // fields the form does not post are saved as their defaults.
            _context.Attach(user).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 when the user is gone and is rethrown when the
                // user still exists. The lists are rebuilt in both branches before leaving.
                if (!UserExists(user.UserID))
                {
                    LoadLists();
                    return NotFound();
                }
                else
                {
                    LoadLists();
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
            bool SetSelected = false;

            // Each list calls GetSlctItms with a different table code and the same remaining
            // arguments, then binds Value and Text as the option value and label.
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
            slUserType = new SelectList(TDCtrlr.GetSlctItms("UserType", "A", true, ""), "Value", "Text");
            slOrganizations = new SelectList(TDCtrlr.GetSlctItms("Organization", "A", true, ""), "Value", "Text");
            slEmpSecuity = new SelectList(TDCtrlr.GetSlctItms("EmpSecurity", "A", true, ""), "Value", "Text");
        }
    }
}
