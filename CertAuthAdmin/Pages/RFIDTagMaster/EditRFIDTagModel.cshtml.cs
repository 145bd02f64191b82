/*
 * Razor Pages model for editing an RFID tag record. GET looks the tag up by its TagUID, taken from
 * the TUID query value, then builds the status and vendor dropdowns and copies the tag's
 * SoldToVendorKey into TempVendr. POST writes TempVendr back into SoldToVendorKey, stamps the
 * record, saves it as a full update and redirects to RFIDTagList. TempVendr carries the chosen
 * vendor between the form and the entity as a string.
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
    public class EditRFIDTagModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        [BindProperty]
        public CertAuth.Domain.RFIDTagMstr RFIDTagMstr { get; set; }
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }
        [BindProperty(Name = "TempVendr", SupportsGet = true)]
        public string TempVendr { get; set; }
        [BindProperty(Name = "TUID", SupportsGet = true)]
        public string TUID { get; set; }
        public List<CertAuth.Domain.VendorMstr> VndrMstr { get; set; }
        public SelectList slStatus { get; set; }
        public SelectList slVendor { get; set; }
        public List<SelectListItem> sliVendor { get; set; }
        public List<CertAuth.Domain.TableDtl> tblDtl { get; set; }
        public List<CertAuth.Domain.VendorMstr> VenMstr { get; set; }

        public EditRFIDTagModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }
        public async Task<IActionResult> OnGetAsync(int? id)
        {
            if(id == null && editID != 0) { id = editID; };
            // The tag is found by TagUID alone; for example, ?TUID=ABC123 loads the row whose
            // TagUID is ABC123. With no match RFIDTagMstr is null, and neither the lists nor
            // TempVendr are filled.
            RFIDTagMstr = await _context.RFIDTagMstr.FirstOrDefaultAsync(m => m.TagUID == TUID);

            if (RFIDTagMstr != null)
            {
                LoadLists();
                TempVendr = RFIDTagMstr.SoldToVendorKey.ToString();
            }

            return Page();
        }
        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }
            // Convert.ToInt32 turns the posted vendor id string into the key. A null TempVendr
            // gives 0, and non-numeric text throws FormatException.
            RFIDTagMstr.SoldToVendorKey = Convert.ToInt32(TempVendr);
            RFIDTagMstr.TimeStamp = DateTime.Now;
            // Attached as Modified, so every column of the row with this key is written from the
            // bound object without a prior read.
            _context.Attach(RFIDTagMstr).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // When the tag no longer exists, the form is redisplayed with rebuilt lists
                // instead of returning a 404.
                if (!RFIDTagMstrExists(RFIDTagMstr.TagUID))
                {
                    LoadLists();
                    return Page();
                }
                else
                {
                    throw;
                }
            }


            return RedirectToPage("./RFIDTagList");
        }

        /// <summary>
        /// Existence is checked by TagUID, matching how the GET handler finds the tag.
        /// </summary>
        private bool RFIDTagMstrExists(string TagUid)
        {
            return _context.RFIDTagMstr.Any(e => e.TagUID == TagUid);
        }
        /// <summary>
        /// Reads RFIDTagMstr.SoldToVendorKey, so RFIDTagMstr must be set before this runs. The GET
        /// handler calls it only after a match.
        /// </summary>
        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
            bool IsSlctd = false;
            VenMstr = _context.VendorMstr.ToList();
            sliVendor = new List<SelectListItem>();
            VndrMstr = new List<CertAuth.Domain.VendorMstr>();
            foreach (CertAuth.Domain.VendorMstr vm in VenMstr)
            {
                // The vendor whose Id equals the tag's SoldToVendorKey is the only option marked
                // selected, and TempVendr is set to that id so the bound value agrees. The flag is
                // reset after each add, so later options are not selected.
                if (vm.Id == RFIDTagMstr.SoldToVendorKey)
                {
                    IsSlctd = true;
                    TempVendr = RFIDTagMstr.SoldToVendorKey.ToString();
                }
                sliVendor.Add(new SelectListItem
                {
                    Value = vm.Id.ToString(),
                    Text = vm.VendorName,
                    Selected = IsSlctd
                });
                IsSlctd = false;
            }
            slVendor = new SelectList(sliVendor, "Value", "Text");

        }
    }
}
