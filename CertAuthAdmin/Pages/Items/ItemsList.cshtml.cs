/*
 * Razor Pages model for the item list. On GET it asks ItemsController, built over the injected
 * context, for the Items_WD rows from GetAll_WD and exposes them as ItemsWD for the view.
 */
using CertAuth.Domain;
using CertAuthAdmin.Controllers;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace CertAuthAdmin.Pages.Items
{
    public class ItemsListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        private CertAuthAdmin.Models.ItemsDA ItmsDA;

        private CertAuthAdmin.Controllers.ItemsController Cntrlr;
        public ItemsListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            ItmsDA = new ItemsDA();
            // The controller is constructed directly with this page's context rather than resolved
            // from the service container.
            Cntrlr = new ItemsController(_context);

        }

        public IList<CertAuth.Domain.Items> Items { get; set; }

        public IList<Items_WD> ItemsWD { get; set; }

        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        public async Task OnGetAsync()
        {
            ItemsWD = Cntrlr.GetAll_WD().ToList();
        }


    }
}
