/*
 * Confirms and performs deletion of one TableDtl row. GET loads the row by id for display and
 * returns 404 when the id is missing or unknown. POST looks the row up again, removes it if found
 * and goes back to the detail list.
 */
using CertAuth.Data;
using CertAuth.Domain;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableDtl
{
    public class TableDtlDeleteModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        public TableDtlDeleteModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        [BindProperty]
        public CertAuth.Domain.TableDtl TableDtl { get; set; }

        public async Task<IActionResult> OnGetAsync(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            TableDtl = await _context.TableDtl
                .FirstOrDefaultAsync(m => m.Id == id);

            if (TableDtl == null)
            {
                return NotFound();
            }
            return Page();
        }

        public async Task<IActionResult> OnPostAsync(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            // A row removed in the meantime leaves TableDtl null, and nothing is deleted.
            TableDtl = await _context.TableDtl.FindAsync(id);

            if (TableDtl != null)
            {
                _context.TableDtl.Remove(TableDtl);
                await _context.SaveChangesAsync();
            }

            // The table code is read from the deleted entity, so the list reopens on the same
            // table. If the row was not found, the route value is null and the list receives no
            // code.
            return RedirectToPage("./TableDtlList", new { TableCode = TableDtl?.TableCode });
        }
    }
}
