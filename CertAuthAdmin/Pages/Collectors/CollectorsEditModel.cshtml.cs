/*
 * Razor Pages model for editing an existing Collectors record. GET finds the record by the route
 * id or, failing that, by the editID query value, then fills the dropdowns. POST overwrites the
 * row with the posted values. The record is attached rather than reloaded, so every column comes
 * from the bound form.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Collectors
{
    public class CollectorsEditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        public CollectorsEditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        [BindProperty]
        public CertAuth.Domain.Collectors Collectors { get; set; }
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }
        public SelectList slStatus { get; set; }
        public SelectList slState { get; set; }
        public SelectList slCountry { get; set; }
        public async Task<IActionResult> OnGetAsync(int? id)
        {
            // A route id takes precedence, and editID is used only when no id came in and editID
            // is nonzero; for example, ?editID=7 loads record 7. With neither, id stays null, no
            // row matches and Collectors is null.
            if (id == null && editID != 0) { id = editID; };
            Collectors = await _context.Collectors.FirstOrDefaultAsync(m => m.Id == id);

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

            Collectors.TimeStamp = DateTime.Now;
            // Attaching with state Modified makes EF update every mapped column of the row with
            // this Id without reading it first.
            _context.Attach(Collectors).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception means no row was updated. If the row is gone the page
                // returns 404; otherwise the exception is rethrown.
                if (!CollectorsExists(Collectors.Id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return RedirectToPage("./CollectorsList");
        }

        /// <summary>
        /// Runs a fresh query, so it reflects a deletion made after the form was loaded.
        /// </summary>
        private bool CollectorsExists(int id)
        {
            return _context.Collectors.Any(e => e.Id == id);
        }

        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
            slState = new SelectList(TDCtrlr.GetSlctItms("ST", "A", false, ""), "Value", "Text");
            slCountry = new SelectList(TDCtrlr.GetSlctItms("Cntry", "A", false, ""), "Value", "Text");
        }
    }
}
