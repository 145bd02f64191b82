/*
 * Page model that shows one collector's items. On GET it chooses the collector ID and loads the
 * list through the GetItem method of a CollectorsController built over the page's injected
 * database context.
 */
using CertAuth.Domain;
using CertAuthAdmin.Controllers;
using CertAuthAdmin.Models;
using CertAuth.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic; 
using System.Linq;
using System.Threading.Tasks; 

namespace CertAuthAdmin.Pages.CollectorItemsList
{
    public class CollectorItems_ListModel : PageModel
    {
 
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly CollectorItemsDA ClctrItmsDA ;
        private readonly CollectorsController Clctr;

        public CollectorItems_ListModel(CertAuth.Data.CertAuthContext context)
        {
            this._context = context;
            ClctrItmsDA = new CollectorItemsDA();
            Clctr = new CollectorsController(_context);
        }

        [BindProperty]
        public IList<CertAuth.Domain.CollectorItemsList> CollectorItemsList { get; set; }

        [BindProperty(SupportsGet = true,Name = "editID")]
        public int editID { get; set; }
        public async Task OnGetAsync(int id)
        {
            // An id of 0 falls back to the bound editID value. Example: id 0 and editID 5 load
            // collector 5, while id 3 takes precedence over any editID. With both at 0, GetItem is
            // still called with 0.
            if (id == 0 && editID !=0 )
            {
                id = editID;
            }

            CollectorItemsList = Clctr.GetItem(id).ToList();
        }
    }
}
