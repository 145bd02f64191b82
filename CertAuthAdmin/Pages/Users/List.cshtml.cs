/*
 * Lists every user by copying UsersDA.GetAll_WD into UserWD on each GET request.
 */
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Linq;

namespace CertAuthAdmin.Pages.Users
{
    public class ListModel : PageModel
    {
        private readonly CertAuth.Data.CertAuthContext _context;

        public ListModel(CertAuth.Data.CertAuthContext context)
        {
            _context = context;
        }

        public IList<User_WD> UserWD { get; set; }

        /// <summary>
        /// UsersDA is created along with the page model rather than injected.
        /// </summary>
        private UsersDA UDA = new UsersDA();
        public void OnGet()
        {
            UserWD = UDA.GetAll_WD().ToList();
        }
    }
}
