/*
 * Lists vendors for display. The GET handler asks a VendorMstrController, built on the page's own
 * EF context, for its VendorMstr_WD rows and materializes them into VendorMstrWD.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Controllers;

namespace CertAuthAdmin.Pages.VendorMstr
{
    public class VendorListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly VendorMstrController Cntrlr;

        [BindProperty]
        public IList<CertAuth.Domain.VendorMstr> VendorMstr { get; set; }

        public IList<CertAuth.Domain.VendorMstr_WD> VendorMstrWD { get; set; }

        [BindProperty(Name = "editID", SupportsGet = true)]
        public int editID { get; set; }

        public VendorListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            // Created directly rather than injected, so it works on this request's context
            // instance.
            this.Cntrlr = new VendorMstrController(_context);
        }

        public async Task OnGetAsync()
        {
            VendorMstrWD = Cntrlr.GetAll_WD().ToList();
        }
    }
}
