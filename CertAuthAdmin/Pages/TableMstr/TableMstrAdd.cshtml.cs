/*
 * Creates a TableMstr row. GET shows an empty form. POST returns the form on validation errors, or
 * else stamps the current local time, adds the row through the context and redirects to the master
 * list.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableMstr
{
    public class TableMstrAddModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private TableMstrController tblMstrCtrlr;
        [BindProperty] public CertAuth.Domain.TableMstr TblMstr { get; set; }
        public TableMstrAddModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            tblMstrCtrlr = new TableMstrController(_context);
        }
        public IActionResult OnGet()
        {
            return Page();
        }

        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // TimeStamp is set on the server after validation, so any posted value is replaced.
            TblMstr.TimeStamp = DateTime.Now;

            _context.TableMstr.Add(TblMstr);
            await _context.SaveChangesAsync();

            return RedirectToPage("./TableMstrList");
        }
    }
}
