/*
 * Razor Pages model for creating a Collectors record. GET fills the dropdown lists and renders the
 * form. POST stamps the bound record, validates it, inserts it through the context and redirects
 * to the list page. The select lists are not posted back, so LoadLists must run again before any
 * re-render.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Collectors
{
    public class CollectorsAddModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;
        private readonly UsersDA UsrCtrlr;

        public CollectorsAddModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
            UsrCtrlr = new UsersDA();
        }

        public IActionResult OnGet()
        {
            LoadLists();
            return Page();
        }

        [BindProperty]
        public CertAuth.Domain.Collectors Collectors { get; set; }
        public SelectList slStatus { get; set; }
        public SelectList slUsers { get; set; }
        public SelectList slState { get; set; }
        public SelectList slCountry { get; set; }

        public async Task<IActionResult> OnPostAsync()
        {
            // The timestamp is set before validation, so it is assigned even when the form is sent
            // back with errors.
            Collectors.TimeStamp = DateTime.Now;
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }

            // Add only marks the entity as new, and nothing is written until SaveChangesAsync. On
            // success the browser is redirected, so a refresh does not repost the form.
            _context.Collectors.Add(Collectors);
            await _context.SaveChangesAsync();

            return RedirectToPage("./CollectorsList");
        }
        /// <summary>
        /// Each SelectList reads the Value and Text properties of the items the data-access helpers
        /// return. The three TableDtlDA lists are keyed by the names passed as the first argument.
        /// </summary>
        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", false, ""), "Value", "Text");
            slUsers = new SelectList(UsrCtrlr.GetSlctItms(), "Value", "Text");
            slState = new SelectList(TDCtrlr.GetSlctItms("ST", "A", false, ""), "Value", "Text");
            slCountry = new SelectList(TDCtrlr.GetSlctItms("Cntry", "A", false, ""), "Value", "Text");
        }
        private void SetUserValues(string Uid)
        { }
    }
}
