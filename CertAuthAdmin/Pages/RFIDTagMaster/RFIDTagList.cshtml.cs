/*
 * Razor Pages model that lists RFID tags. On GET it reads the RFIDTagMstr_WD rows from GetAll_WD
 * through RFIDTagMstrDA, which shares the injected context, and exposes them as RFIDTagMstrWD.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace CertAuthAdmin.Pages.RFIDTagMaster
{
    public class RFIDTagListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        private CertAuthAdmin.Models.RFIDTagMstrDA DA;

        public IList<RFIDTagMstr_WD> RFIDTagMstrWD { get; set; }

        [BindProperty(Name = "editID", SupportsGet = true)]
        public string editID { get; set; }
        [BindProperty(Name = "TUID", SupportsGet = true)]
        public string TUID { get; set; }

        public RFIDTagListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            DA = new CertAuthAdmin.Models.RFIDTagMstrDA(_context);
        }

        public void OnGet()
        {
            // ToList materializes the results here, so the view works with an in-memory list
            // rather than a deferred query.
            RFIDTagMstrWD = DA.GetAll_WD().ToList();


        }
    }
}
