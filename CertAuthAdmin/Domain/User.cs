/*
 * A portal user record keyed by the UserID string, and a subclass that carries descriptions of its
 * type, organization, security and status codes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CertAuth.Domain
{
    // A portal user; UserID (the sign-in email) is the key.
    public class User
    {
        [Key]
        public string UserID { get; set; }
        public string OID { get; set; }
        public int VendorKey { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string UserType { get; set; }
        public string OrganizationID { get; set; }
        public string TagID { get; set; }
        public string PhotoBLOB { get; set; }
        public string EmployeeSecurity { get; set; }
        /// <summary>
        /// System.Text.Json skips Passphrase both when writing and when reading, so serialized
        /// users never include it and JSON bodies cannot set it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string Passphrase { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    // A user with the descriptions of its codes (Users_GetAll_WD).
    public class User_WD : User
    {
        public string UsrTypeDesc { get; set; }
        public string OrgDesc { get; set; }
        public string SecurityDesc { get; set; }
        public string StatusDesc { get; set; }
    }
}
