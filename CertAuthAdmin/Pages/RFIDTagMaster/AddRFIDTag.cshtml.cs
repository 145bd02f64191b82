/*
 * Razor Page handler that adds one RFID tag. GET fills the status and vendor drop-downs. POST
 * rejects a TagUID already in RFIDTagMstr and redisplays the form with rebuilt lists when
 * validation fails. Otherwise it stamps the tag, inserts it through RFIDTagMstrDA and redirects to
 * RFIDTagList. The injected context is shared with RFIDTagMstrDA, so the existence checks and the
 * insert go through the same context instance.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.RFIDTagMaster
{
    public class AddRFIDTagModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        private readonly RFIDTagMstrDA RTMCtrl;
        public AddRFIDTagModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
            RTMCtrl= new RFIDTagMstrDA(_context);
        }

        public IActionResult OnGet()
        {
            LoadLists();

            return Page();
        }

        [BindProperty]
        public CertAuth.Domain.RFIDTagMstr RFIDTagMstr { get; set; }
        public SelectList slStatus { get; set; }
        public List<SelectListItem> sliStatus { get; set; }

        public SelectList slVendor { get; set; }
        public List<SelectListItem> sliVendor { get; set; }
        public List<CertAuth.Domain.TableDtl> tblDtl { get; set; }
        public List<CertAuth.Domain.VendorMstr> VenMstr { get; set; }
        public CertAuth.Domain.VendorMstr tblVendrMstr { get; set; }
        public async Task<IActionResult> OnPostAsync()
        {
            // The duplicate check runs before ModelState.IsValid is read, so a repeated TagUID
            // becomes a validation error and the form comes back. The message is filed under the
            // key RFIDTagMstr.TagEPC, so it appears wherever the page renders that key.
            if (Exists(RFIDTagMstr.TagUID))
            {
                ModelState.AddModelError("RFIDTagMstr.TagEPC", "This RFID Tag has already exists.");
                
            }
            if (!ModelState.IsValid)
            {
                // The select lists are not part of the posted data, so every redisplay must
                // rebuild them before rendering.
                LoadLists();
                return Page();
            }
            try
            {
                #region "Insert RFID TAG"
                // Clearing Id leaves the key to the insert rather than to any posted value.
                // TimeStamp records the server's local time.
                RFIDTagMstr.Id = null;
                RFIDTagMstr.TimeStamp = System.DateTime.Now;
                RTMCtrl.InsertTagMstr(RFIDTagMstr);
                #endregion
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency failure, a TagUID that is now present ends the request with
                // 400 Bad Request; otherwise the exception propagates.
                if (Exists(RFIDTagMstr.TagUID))
                {
                    return BadRequest();
                }
                else
                {
                    throw;
                }
            }
            return RedirectToPage("./RFIDTagList");
        }

        private bool Exists(string pTagUID)
        {
            return _context.RFIDTagMstr.Any(e => e.TagUID == pTagUID);
        }
        private void LoadLists()
        {
            bool SetSelected = false;
            // Status options come from TableDtlDA under the table code "Status". Vendor options
            // are built from every VendorMstr row, using Id as the value and VendorName as the
            // text.
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");

            VenMstr = _context.VendorMstr.ToList();

            sliVendor = new List<SelectListItem>();
            foreach (CertAuth.Domain.VendorMstr m in VenMstr)
            {
                sliVendor.Add(new SelectListItem { Value = m.Id.ToString(), Text = m.VendorName, Selected = SetSelected });
                SetSelected = false;
            }
            slVendor = new SelectList(sliVendor, "Value", "Text");
        }
    }
}
