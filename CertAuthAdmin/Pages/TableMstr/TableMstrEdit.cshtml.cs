/*
 * Edits one TableMstr row. GET takes the id from the route or falls back to the bound editID,
 * loads the row and fills the status list only when the row exists. POST redisplays with a rebuilt
 * list on validation errors. Otherwise it stamps the row, attaches it as modified, saves it and
 * returns to the master list.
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
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableMstr
{
    public class TableMstrEditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;

        public TableMstrEditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        [BindProperty]
        public CertAuth.Domain.TableMstr TableMstr { get; set; }

        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        public SelectList slStatus { get; set; }

        public async Task<IActionResult> OnGetAsync(int? id)
        {
            // editID is an int, so 0 means it was not supplied; a route id always takes priority.
            if (id == null && editID != 0)
            {
                id = editID;
            }

            TableMstr = await _context.TableMstr
                .FirstOrDefaultAsync(m => m.Id == id);

            // When no row matches, slStatus stays null and the page renders with TableMstr null
            // instead of returning 404.
            if (TableMstr != null)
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

            TableMstr.TimeStamp = DateTime.Now;

            // Attach with state Modified updates every column from the posted object, keyed by its
            // Id, without first loading the stored row.
            _context.Attach(TableMstr).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency failure, a row that no longer exists yields 404; if it still
                // exists the exception is rethrown.
                if (!TableMstrExists(TableMstr.Id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return RedirectToPage("./TableMstrList");
        }

        private bool TableMstrExists(int id)
        {
            return _context.TableMstr.Any(e => e.Id == id);
        }
        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
        }
    }
}
