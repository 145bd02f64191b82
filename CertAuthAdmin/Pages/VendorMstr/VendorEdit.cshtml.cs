/*
 * Edits a vendor record and links it to a portal login. GET loads the vendor by id, falling back
 * to the editID query value, then shows the UserID of the user whose VendorKey points at the
 * vendor and fills five dropdowns. POST validates and looks up the entered UserID. It then saves
 * the vendor and that user in one SaveChangesAsync, setting the user's VendorKey and marking the
 * user's type as vendor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;

namespace CertAuthAdmin.Pages.VendorMstr
{
    public class VendorEditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;

        [BindProperty]
        public CertAuth.Domain.VendorMstr VendorMstr { get; set; }
        /// <summary>
        /// SupportsGet lets a query such as ?editID=5 bind on GET as well as on POST.
        /// </summary>
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }
        public  User _user { get; set; }

        /// <summary>
        /// Remote makes client-side validation call the VerifyUserID action on the Users
        /// controller. Required puts an empty value into the ModelState errors before the lookup
        /// runs.
        /// </summary>
        [BindProperty(Name = "UserID")]
        [Required]
        [Remote("VerifyUserID", "Users")]
        public string UserID { get; set; }

        public SelectList slStatus { get; set; }
        public SelectList slPhone { get; set; }
        public SelectList slState { get; set; }
        public SelectList slCountry { get; set; }
        public SelectList slCredRate { get; set; }

        public VendorEditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        public async Task<IActionResult> OnGetAsync(int? id )
        {

            // An explicit id wins. With neither value set, id stays null, no vendor matches and
            // the page returns 404.
            if(!id.HasValue && editID != 0)
            {
                id = editID;
            }
            //  Get Vendor Portal Login ID - If exist

            this.VendorMstr = await _context.VendorMstr.FirstOrDefaultAsync(
                                                m => m.Id == id);

            if (this.VendorMstr == null)
            {
                return NotFound();
            }

            // Takes the first user whose VendorKey equals this vendor's Id; if there is none, the
            // UserID field starts empty.
            _user = await _context.Users.FirstOrDefaultAsync(
                                        u => u.VendorKey == this.VendorMstr.Id);

            if (_user != null && !string.IsNullOrEmpty(_user.UserID))
                UserID = _user.UserID;

            LoadLists();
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
             // A new page model is created per request, so on POST _user is set only here. A
             // lookup that throws or finds nothing leads to the not-found error below.
             if (!string.IsNullOrEmpty(UserID))
            {
                try{

                 _user = await _context.Users.FirstOrDefaultAsync(
                                     u => u.UserID == UserID);

                }catch(Exception)
                {}

            }

            if (_user == null)
            {
                ModelState.AddModelError("UserID", $"User {UserID} does not exist.");
                LoadLists();
                return Page();
            }

            VendorMstr.TimeStamp = DateTime.Now;
            // The Modified state updates every mapped column from the posted values, not only the
            // changed ones.
            _context.Attach(VendorMstr).State = EntityState.Modified;

            try
            {
                // Both entities are saved in the same SaveChangesAsync call, so the vendor update
                // and the user link are written together.
                _user.VendorKey = VendorMstr.Id;
                _user.UserType = "Vndr";

                _context.Attach(_user).State = EntityState.Modified;

                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A vendor deleted meanwhile returns 404; other concurrency errors propagate.
                if (!VendorMstrExists(VendorMstr.Id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return RedirectToPage("./VendorList");
        }

        private bool VendorMstrExists(int id)
        {
            return _context.VendorMstr.Any(e => e.Id == id);
        }

        /// <summary>
        /// Rebuilt for every displayed page because SelectLists are not posted back. Each list asks
        /// for active ("A") rows with selection enabled and an empty selected value.
        /// </summary>
        private void LoadLists()
        {
            slStatus = new SelectList(
                this.TDCtrlr.GetSlctItms(
                "Status", "A", true, ""), "Value", "Text");

            slPhone = new SelectList(
                this.TDCtrlr.GetSlctItms(
                "phonetype", "A", true, ""), "Value", "Text");

            slState = new SelectList(
                this.TDCtrlr.GetSlctItms(
                "ST", "A", true, ""), "Value", "Text");

            slCountry = new SelectList(
                this.TDCtrlr.GetSlctItms(
                "Cntry", "A", true, ""), "Value", "Text");

            slCredRate = new SelectList(
                this.TDCtrlr.GetSlctItms(
                "CR", "A", true, ""), "Value", "Text");

        }
    }
}
