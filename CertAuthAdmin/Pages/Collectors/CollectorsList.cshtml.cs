/*
 * A Razor page model that, on GET, fills Clctrs with every row returned by
 * CollectorsController.GetAll. That controller is built over the same context that was injected
 * into the page.
 */
using CertAuth.Domain;
using CertAuthAdmin.Controllers;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Collectors
{
    /// <summary>
    /// Lists collectors as CollectorsLst rows from CollectorsController.
    /// </summary>
    public class CollectorsListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        private CertAuthAdmin.Models.CollectorsDA ClctrsDA;

        private CertAuthAdmin.Controllers.CollectorsController Cntrlr;
        public CollectorsListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            ClctrsDA = new CollectorsDA();
            // The controller is created here rather than injected, so it shares this page's
            // context instance.
            Cntrlr = new CollectorsController(_context);

        }

        public IList<CertAuth.Domain.Collectors> Collectors { get; set; }

        public IList<CollectorsLst> Clctrs { get; set; }

        /// <summary>
        /// SupportsGet lets editID bind on GET requests; for example, ?editID=5 sets it to 5, and a
        /// missing value leaves it at 0.
        /// </summary>
        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        public async Task OnGetAsync()
        {
            // ToList runs the query here; the method awaits nothing and completes synchronously.
            Clctrs = Cntrlr.GetAll().ToList();

        }
    }
}
