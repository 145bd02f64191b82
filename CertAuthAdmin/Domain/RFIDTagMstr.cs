using System;

namespace CertAuth.Domain
{
    public class RFIDTagMstr
    {
        public int? Id { get; set; }
        public string TagUID { get; set; }
        public string TagSignature { get; set; }
        public int SoldToVendorKey { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    // A tag with its vendor's name and status description (RFIDTagMstr_SelectAll_WD).
    public class RFIDTagMstr_WD : RFIDTagMstr
    {
        public string VendorName { get; set; }
        public string StatusDesc { get; set; }
    }

    // A tag with the item that holds it, if any (RFIDTagMstr_Select_Unassigned).
    public class RFIDTagMstr_UnAssigned
    {
        public int Id { get; set; }
        public string TagUID { get; set; }
        public int RFIDKey { get; set; }
        public string ItemName { get; set; }
    }
}
