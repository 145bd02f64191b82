/*
 * Handles the home page for a signed-in user by reading identity claims, looking the user up by
 * email in the Users table and creating a default record on the first visit. setclaims must run
 * first, because the lookup and AddUser read the oid, name and email fields it fills. For an
 * existing record, a numeric EmployeeSecurity becomes both SecType and SecurityType. New users are
 * inserted through UsersDA rather than through the EF context.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using CertAuth.Data;
using CertAuth.Domain;
using CertAuthAdmin.Models;

namespace CertAuthAdmin.Pages
{
    public class IndexModel : PageModel
    {
        private readonly ILogger<IndexModel> _logger;
        private readonly CertAuth.Data.CertAuthContext _context;
        UsersDA UDA;

        public string oid;
        public string givenname;
        public string surname;
        public string email;
        public User user { get; set; }
        /// <summary>
        /// Valid only after setclaims has set both names; for example, " Ann" and "Lee " give "Ann
        /// Lee".
        /// </summary>
        public string fullname
        {
            get =>
                givenname.Trim() + " " + surname.Trim();
        }

        // Security
        public string SecurityType = "";
        /// <summary>
        /// Stays 0 when the record has a non-numeric security code.
        /// </summary>
        public int SecType = 0; // SecurityTypes

        public IndexModel(ILogger<IndexModel> logger, CertAuth.Data.CertAuthContext context)
        {
            _logger = logger;
            _context = context;
            UDA = new UsersDA();
        }

        public void OnGet()
        {
            setclaims();
            // Without an emails claim, no lookup or insert happens and user stays null.
            if (!string.IsNullOrEmpty(email))
            {
                user = _context.Users.FirstOrDefault(m => m.UserID == email);

                if (user != null) /* Already set up in User*/
                {
                    // "0010" parses to 10 while SecurityType keeps the text "0010". On failure
                    // TryParse already leaves 0, and SecurityType stays empty.
                    var result = Int32.TryParse(user.EmployeeSecurity, out SecType);
                    if (result) /* EmployeeSecurity is Numeric */
                        SecurityType = user.EmployeeSecurity;
                    else
                        SecType = 0;
                }
                else
                    AddUser();
            }
        }

        /////////////////////////////////////////////////
        public void setclaims()
        {
            // Claim types not listed are ignored, and a missing claim leaves its field null. If a
            // type repeats, the last value wins.
            foreach (var claim in User.Claims)
            {
                switch(claim.Type){
                    case "http://schemas.microsoft.com/identity/claims/objectidentifier":
                        oid = claim.Value;
                        break;
                    case "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname":
                        givenname = claim.Value;
                        break;
                    case "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname":
                        surname = claim.Value;
                        break;
                    case "emails":
                        email = claim.Value;
                        break;

                } // switch

            } // foreach

        } // setclaims -----------------------

        ////////////////////////////////////////
        // Adds Email to User Table with default values
        public bool AddUser()
        {
            // Builds an active record keyed by email with the default security code and returns
            // whether UsersDA stored it. user is set only on success, so after a failed insert the
            // page has no record.
            User usr = new User();
            usr.UserID = email; // email is PK
            usr.FirstName = givenname;
            usr.LastName = surname;
            usr.UserType = "Usr";
            usr.OID = oid;
            usr.Status = "A";
            usr.EmployeeSecurity = "0010"; // Default - Contributer
            usr.TimeStamp = DateTime.Now;

            if(UDA.InsertUser(usr))
            {
                user = usr;
                return true;
            }
            else
                return false;

        } // AddUser -------------------------

    } // End Class
}
