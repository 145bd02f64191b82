/*
 * A vendor master record with address, two typed phone numbers, a contact, and credit data. A
 * subclass adds descriptions of its state, country, phone-type, credit-rating and status codes.
 */
using System;

namespace CertAuth.Domain
{
    public class VendorMstr
    {
        /// <summary>
        /// By EF Core convention Id is the key; VendorId and VendorNbr are separate strings.
        /// </summary>
        public int Id { get; set; }
        public string VendorId { get; set; }
        public string VendorNbr { get; set; }
        public string VendorName { get; set; }
        public string VendorAddress1 { get; set; }
        public string VendorAddress2 { get; set; }
        public string VendorCity { get; set; }
        /// <summary>
        /// The state, country, phone type, credit rating and status fields hold codes, and
        /// VendorMstr_WD carries their descriptions.
        /// </summary>
        public string VendorState_Province { get; set; }
        public string VendorCountry { get; set; }
        public string VendorPostalCode { get; set; }
        public string VendorPhone1 { get; set; }
        public string VendorPhone2 { get; set; }
        public string VendorPhoneType1 { get; set; }
        public string VendorPhoneType2 { get; set; }
        public string VendorFax { get; set; }
        public string VendorContact { get; set; }
        /// <summary>
        /// CertAuthContext.OnModelCreating sets this property's precision to (18,2), so stored
        /// values keep two decimal places.
        /// </summary>
        public decimal CreditLimit { get; set; }
        public string CreditRating { get; set; }
        public string Status { get; set; }
        public string Comments { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    // A vendor with the descriptions of its codes (VendorMstr_GetAllWD).
    public class VendorMstr_WD : VendorMstr
    {
        public string StateDesc { get; set; }
        public string CountryDesc { get; set; }
        public string PhoneType1Desc { get; set; }
        public string PhoneType2Desc { get; set; }
        public string CreditRatingDesc { get; set; }
        public string StatusDesc { get; set; }
    }
}
