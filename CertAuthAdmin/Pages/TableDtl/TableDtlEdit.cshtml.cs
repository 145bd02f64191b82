/*
 * Edits one TableDtl row. GET takes the row id from the route or, failing that, from the bound
 * editDtlID, then loads the row and its table code and fills the status drop-down. POST stamps the
 * posted row, attaches it as modified so every column is written, and returns to the detail list
 * for the posted TableCode. A concurrency failure becomes 404 when the row has vanished and is
 * rethrown otherwise.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableDtl
{
    public class TableDtlEditModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;

        public TableDtlEditModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        [BindProperty]
        public CertAuth.Domain.TableDtl TableDtl { get; set; }

        [BindProperty(Name = "editDtlID", SupportsGet = true)]
        public int editDtlID { get; set; }

        [BindProperty(Name = "TableDesc", SupportsGet = true)]
        public string TableDesc { get; set; }

        [BindProperty(Name = "TableCode", SupportsGet = true)]
        public string TableCode { get; set; }

        [BindProperty(Name = "TableCode1", SupportsGet = true)]
        public string TableCode1 { get; set; }
        public SelectList slStatus { get; set; }


        public async Task<IActionResult> OnGetAsync(int? id)
        {
            // The route id wins, and editDtlID is used only when no id is given and it is
            // non-zero. When no row matches, TableDtl stays null and the page still renders.
            if (id == null  && editDtlID != 0)
            {
                id = editDtlID;
            }
            // TableCode1 keeps the code the caller passed, before TableCode is replaced by the
            // loaded row's own code.
            TableCode1 = TableCode;
            TableDtl = await _context.TableDtl
                .FirstOrDefaultAsync(m => m.Id == id);

            if (TableDtl != null)
            {
                TableCode = TableDtl.TableCode;
            }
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

            TableDtl.TimeStamp = System.DateTime.Now;

            // Attaching with state Modified marks every property for update without reading the
            // stored row, so any field the form does not post is written as its default.
            _context.Attach(TableDtl).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists returns 404; if the row
                // still exists the exception is rethrown.
                if (!TableDtlExists(TableDtl.Id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            // The bound TableCode is used so the list reopens on the table this row belongs to.
            return RedirectToPage("./TableDtlList", new { TableCode = TableCode });
        }

        private bool TableDtlExists(int id)
        {
            return _context.TableDtl.Any(e => e.Id == id);
        }

        private void LoadLists()
        {
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", true, ""), "Value", "Text");
        }

    }
}
