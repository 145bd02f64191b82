/*
 * Adds one TableDtl row under a table code. GET receives TableCode from the query, keeps a copy in
 * TableCodeBack and looks up the matching TableMstr to show its short description. POST copies the
 * bound TableCode onto the new row, timestamps it, saves it through the context and returns to the
 * detail list for the same code. TableCode, TableCodeBack and TableDesc bind on GET as well as
 * POST, so the form has to post TableCode back for the row to land under the right table.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableDtl
{
    public class AddTableDtlModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly TableDtlDA TDCtrlr;

        public AddTableDtlModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            TDCtrlr = new TableDtlDA();
        }

        [BindProperty]
        public CertAuth.Domain.TableDtl TableDtl { get; set; }

        [BindProperty(Name = "TableCode", SupportsGet = true)]
        public string TableCode { get; set; }
        [BindProperty(Name = "TableCodeBack", SupportsGet = true)]
        public string TableCodeBack { get; set; }

        [BindProperty(Name = "TableDesc", SupportsGet = true)]
        public string TableDesc { get; set; }

        public CertAuth.Domain.TableMstr TblMstr { get; set; }

        public SelectList slStatus { get; set; }

        public IActionResult OnGet(string TableCode)
        {
            TableCodeBack = TableCode;
            LoadLists();

            // Without a code the page still renders, but TableDesc stays empty; an unknown code
            // likewise leaves TableDesc unset.
            if (TableCode != null)
            {
                
                TblMstr = _context.TableMstr
                    .FirstOrDefault(e => e.TableCode == TableCode);
                if (TblMstr != null)
                {
                    TableDesc = TblMstr.TableDescShort;
                }
            }
            return Page();
        }
            

        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://aka.ms/RazorPagesCRUD.
        public async Task<IActionResult> OnPostAsync()
        {
           // The table code is taken from the bound TableCode property, so any TableDtl.TableCode
           // sent by the form is overwritten. TableCodeBack is set as well, so a redisplayed form
           // keeps its back link.
           TableDtl.TableCode = TableCode;
            TableDtl.TimeStamp = System.DateTime.Now;
            TableCodeBack = TableDtl.TableCode;
            
            if (!ModelState.IsValid)
            {
                LoadLists();
                return Page();
            }

            _context.TableDtl.Add(TableDtl);
            await _context.SaveChangesAsync();

            // The route value lets TableDtlList reopen on the same table. For example,
            // TableCode=Status lists the Status rows again.
            return RedirectToPage("./TableDtlList", new { TableCode = TableCode });
        }
       
        private void LoadLists()
        {
            // This page passes false as the third argument, where the edit pages pass true.
            slStatus = new SelectList(TDCtrlr.GetSlctItms("Status", "A", false, ""), "Value", "Text");
        }
    }
}
