/*
 * Shows all table-master rows: OnGetAsync fills TableMstrWD from TableMstrDA.GetAll_WD, and the
 * page renders that list.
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

namespace CertAuthAdmin.Pages.TableMstr
{
    public class TableMstrListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        [BindProperty]
        public IList<TableMstr_WD> TableMstrWD { get; set; }

        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        [BindProperty(Name = "TableCode")]
        public string TableCode { get; set; }

        /// <summary>
        /// TableMstrDA is constructed with no arguments when the page is created, so it does not
        /// share the injected context.
        /// </summary>
        private readonly TableMstrDA DA = new TableMstrDA();

        public TableMstrListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        public IList<CertAuth.Domain.TableMstr> TableMstr { get; set; }


        public async Task OnGetAsync()
        {
            // ToList copies the sequence into TableMstrWD once per request, so the view works on a
            // fixed list.
            TableMstrWD = DA.GetAll_WD().ToList();
        }
    }
}
