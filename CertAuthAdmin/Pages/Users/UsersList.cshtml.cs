/*
 * Lists every user for UsersList, the page Edit redirects to after a save. OnGetAsync copies
 * UsersDA.GetAll_WD into UserWD.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CertAuthAdmin.Pages.Users
{
    public class UsersListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;
        private readonly UsersDA UDA;

        public UsersListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
            UDA = new UsersDA();
        }

        [BindProperty]
        public IList<User_WD> UserWD { get; set; }

        /// <summary>
        /// editID binds from the query on GET as well, so a link can carry a user id into the page.
        /// </summary>
        [BindProperty(Name = "editID", SupportsGet = true)]
        public string editID { get; set; }
        /// <summary>
        /// The load inside this handler runs synchronously, although the method returns a Task.
        /// </summary>
        public async Task OnGetAsync()
        {
            UserWD = UDA.GetAll_WD().ToList();
        }
    }
}
