/*
 * Lists the detail rows for one table code. OnGetAsync picks the code from the TCode argument,
 * then the bound TableCode, then TableCodeBack. It loads the rows through TableDtlDA and, when any
 * exist, reads the short description of their TableMstr. The chosen code is written back to
 * TableCode so the page can link onward with it.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.TableDtl
{
    public class TableDtlListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        public string strTblCode;
        [BindProperty(Name = "TableDtlWD", SupportsGet = true)]
        public IList<CertAuth.Domain.TableDtl_WD> TableDtlWD { get; set; }

        public CertAuth.Domain.TableMstr TblMstr { get; set; }

        [BindProperty(Name = "editDtlID", SupportsGet = true)]
        public int editDtlID { get; set; }

        [BindProperty(Name = "TableDesc", SupportsGet = true)]
        public string TableDesc { get; set; }

        [BindProperty(Name = "TableCode", SupportsGet = true)]
        public string TableCode { get; set; }

        [BindProperty(Name = "TableCodeBack", SupportsGet = true)]
        public string TableCodeBack { get; set; }

        private readonly TableDtlDA DA = new TableDtlDA();

        public TableDtlListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        public IList<CertAuth.Domain.TableDtl> TableDtl { get; set; }


        public async Task<IActionResult> OnGetAsync(string TCode)
        {
            // Precedence example: with TCode null, TableCode=UserType and TableCodeBack=Status,
            // the first branch sets TCode to UserType. The second branch is then skipped because
            // TCode is no longer null.
            if (TCode == null && TableCode != null)
            {
                TCode = TableCode;
                strTblCode = TableCode;
            }
            if (TCode == null && TableCodeBack != null)
            {
                TCode = TableCodeBack;
                strTblCode = TableCodeBack;
            }

            if (TCode != null)
            {
                TableCode = TCode;
                // The code is passed with the string "All" as the second argument. TableDesc is
                // set only when at least one row comes back, so an empty table shows no
                // description.
                TableDtlWD = DA.GetRecrdByTableCodeWD(TCode, "All").ToList();
                if (TableDtlWD != null && TableDtlWD.Count > 0)
                {
                    // The master row is found by the first detail row's TableCode rather than by
                    // TCode.
                    TblMstr = _context.TableMstr
                                        .FirstOrDefault(e => e.TableCode == TableDtlWD[0].TableCode);
                    if (TblMstr != null)
                    {
                        TableDesc = TblMstr.TableDescShort;
                    }
                }               
            }
             return Page();
        }
    }
}
