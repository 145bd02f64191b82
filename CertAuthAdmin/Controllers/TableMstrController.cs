/*
 * An API controller routed as api/TableMstr/{action} that keeps the injected CertAuthContext for
 * its actions.
 */
using CertAuth.Data;
using Microsoft.AspNetCore.Mvc;

namespace CertAuthAdmin.Controllers
{
    [Route("api/[controller]/[action]")]
    public class TableMstrController : Controller
    {
        private CertAuthContext _context;

        public TableMstrController(CertAuthContext context)
        {
            _context = context;
        }
    }
}
