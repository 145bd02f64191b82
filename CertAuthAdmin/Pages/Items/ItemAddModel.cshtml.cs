/*
 * Razor Pages model for creating an Items record. GET builds the dropdowns and renders the form:
 * lookup lists come from TableDtlDA, RFID tags from RFIDTagMstrDA, and vendors straight from the
 * context. POST validates, stamps TimeStamp, inserts the record and redirects to ItemsList. When
 * validation fails the lists are rebuilt, since they are not part of the posted form.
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
    public class ItemAddModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        private readonly RFIDTagMstrDA TagMstrCtrl;
        public ItemAddModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
            // RFIDTagMstrDA is given this page's context, so its reads go through the same
            // request-scoped context as the rest of the page.
            TagMstrCtrl = new RFIDTagMstrDA(_context);
        }

        [BindProperty]
        public CertAuth.Domain.Items Items { get; set; }
        public List<CertAuth.Domain.VendorMstr> VenMstr { get; set; }
        public SelectList slStatus { get; set; }
        public SelectList slItmType { get; set; }
        public SelectList slItmSubType { get; set; }
        public SelectList slCat { get; set; }
        public SelectList slSubCat { get; set; }
        public SelectList slLeague { get; set; }
        public SelectList slTeam { get; set; }
        public SelectList slRFIDMstr { get; set; }
        public SelectList slVendor { get; set; }
        public List<SelectListItem> sliVendor { get; set; }
        public IActionResult OnGet()
        {
            LoadLists();
            return Page();
        }

        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }
            // Here the timestamp is set only after validation passes, so a rejected form keeps
            // whatever value was posted.
            Items.TimeStamp = DateTime.Now;

            _context.Items.Add(Items);
            await _context.SaveChangesAsync();

            return RedirectToPage("./ItemsList");
        }
        /// <summary>
        /// Called on every render path because SelectList properties are not bound from the post
        /// and would otherwise be null in the view.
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
            // RFID tag options come from the tag data-access helper rather than from TableDtlDA.
            slRFIDMstr = new SelectList(TagMstrCtrl.GetSlctItms(), "Value", "Text");

            bool IsSlctd = false;
            // Vendors are loaded in full from VendorMstr. Each becomes an option whose value is
            // the vendor Id as a string and whose text is VendorName.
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
            // Wraps the SelectListItem list in a SelectList, reading its Value and Text
            // properties.
            slVendor = new SelectList(sliVendor, "Value", "Text");


        }
    }
}
