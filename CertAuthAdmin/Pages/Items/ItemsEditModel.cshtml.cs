/*
 * Razor Pages model for editing an Items record. GET picks the record from the route id or the
 * editID query value, sets Message when nothing is chosen or found, and builds the dropdowns. POST
 * saves the bound record as a full update and redirects to ItemsList. Validation errors on RFIDKey
 * and InitialVendorKey are ignored, so a post whose only invalid fields are those two is still
 * saved. LoadLists also looks up the tag UID for the item's RFIDKey and exposes it through
 * RFIDTag.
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
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Items
{
    public class ItemsEditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        private readonly RFIDTagMstrDA TagMstrCtrl;
        public ItemsEditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
            TagMstrCtrl = new RFIDTagMstrDA(context);
        }

        [BindProperty]
        public CertAuth.Domain.Items Items { get; set; }
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }
        /// <summary>
        /// Bound from the query on GET as well as from the form. LoadLists overwrites it with the
        /// TagUID of the item's tag when RFIDKey is set.
        /// </summary>
        [BindProperty(Name = "RFIDTag", SupportsGet = true)]
        public string RFIDTag { get; set; }
        public List<CertAuth.Domain.VendorMstr> VenMstr { get; set; }
        public SelectList slStatus { get; set; }
        public SelectList slItmType { get; set; }
        public SelectList slItmSubType { get; set; }
        public SelectList slCat { get; set; }
        public SelectList slSubCat { get; set; }
        public SelectList slLeague { get; set; }
        public SelectList slTeam { get; set; }
        public SelectList slVendor { get; set; }
        public List<SelectListItem> sliVendor { get; set; }
        public SelectList slRFIDMstr { get; set; }
        public CertAuth.Domain.VendorMstr tblVendrMstr { get; set; }
        public CertAuth.Domain.RFIDTagMstr tblRFIDMstr { get; set; }
        public string Message { get; set; }

        public async Task<IActionResult> OnGetAsync(int? id)
        {
            // Message is set but the lookup still runs. With no id the query matches nothing,
            // Items ends up null, and the same message is set again below.
            if (id == null && editID == 0)
            {
                Message = "Select a Item to Edit";
            }

            if (id == null && editID != 0) { id = editID; };
            Items = await _context.Items.FirstOrDefaultAsync(m => m.Id == id);

            // Covers both a missing id and an id with no matching row, for example editID=999 when
            // no such Items row exists.
            if (Items == null)
            {
                Message = "Select a Item to Edit";
            }

            LoadLists();
            return Page();
        }
        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {

                // Any invalid entry other than the two keys below sends the form back. For
                // example, errors only on Items.RFIDKey let the loop finish without returning, and
                // the save goes ahead.
                foreach (var state in ModelState)
                {
                    string Key = state.Key;
                    if (Key != "Items.RFIDKey" && Key != "Items.InitialVendorKey")
                    {
                        if (state.Value.ValidationState == Microsoft.AspNetCore.Mvc.ModelBinding.ModelValidationState.Invalid)
                        {
                            LoadLists();
                            return Page();
                        }
                    }
                }
            }

            Items.TimeStamp = DateTime.Now;
            // Marks every column of the row with this Id as changed, so any field not posted is
            // saved with whatever value the bound object holds.
            _context.Attach(Items).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // If the row was deleted after it was loaded, 404 is returned; any other
                // concurrency failure propagates.
                if (!ItemsExists(Items.Id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return RedirectToPage("./ItemsList");
        }

        private bool ItemsExists(int id)
        {
            return _context.Items.Any(e => e.Id == id);
        }

        /// <summary>
        /// The TableDtlDA lists are always built, but the tag lookup and vendor list run only when
        /// Items is set. After a GET that found nothing, slVendor stays null.
        /// </summary>
        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
            slItmType = new SelectList(TDCtrlr.GetSlctItms("ItemType", "A", true, ""), "Value", "Text");
            slItmSubType = new SelectList(TDCtrlr.GetSlctItms("ItemSubType", "A", true, ""), "Value", "Text");
            slCat = new SelectList(TDCtrlr.GetSlctItms("ItemCategory", "A", true, ""), "Value", "Text");
            slSubCat = new SelectList(TDCtrlr.GetSlctItms("ItemSubCategory", "A", true, ""), "Value", "Text");
            slLeague = new SelectList(TDCtrlr.GetSlctItms("ItemLeague", "A", true, ""), "Value", "Text");
            slTeam = new SelectList(TDCtrlr.GetSlctItms("ItemTeam", "A", true, ""), "Value", "Text");

            // RFIDKey is nullable and 0 is treated as no tag. Otherwise the tag row with that Id
            // is read and its TagUID copied into RFIDTag; for example, RFIDKey 12 shows tag 12's
            // UID.
            if (Items != null) {  if (Items.RFIDKey != null && Items.RFIDKey != 0)
                {
                    CertAuth.Domain.RFIDTagMstr tagMstr = _context.RFIDTagMstr.FirstOrDefault(m => m.Id == Items.RFIDKey);
                    RFIDTag = tagMstr.TagUID;
                }
                bool IsSlctd = false;
                // Same vendor list as the add page: one option per VendorMstr row, with the Id as
                // the value and VendorName as the text.
                VenMstr = _context.VendorMstr.ToList();
                sliVendor = new List<SelectListItem>();
                foreach (CertAuth.Domain.VendorMstr vm in VenMstr)
                {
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
}
