/*
 * An item record that holds its type and category classification, its league, team and entity, its
 * first vendor and an optional RFID tag key. A subclass adds the vendor name, the tag UID and the
 * status text for display.
 */
using System;

namespace CertAuth.Domain
{
    public class Items
    {
        public int Id { get; set; }
        public string ItemType { get; set; }
        public string ItemSubType { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string League { get; set; }
        public string Team { get; set; }
        public string Entity { get; set; }
        public string ItemName { get; set; }
        public string Description { get; set; }
        public DateTime InitialDate { get; set; }
        /// <summary>
        /// Both keys are nullable plain ints, not navigation properties, so an item may have no
        /// vendor or no tag.
        /// </summary>
        public int? InitialVendorKey { get; set; }
        public int? RFIDKey { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    // An item with its vendor's name, its tag's UID and its status description (Items_GetAllWD).
    public class Items_WD : Items
    {
        public string InitialVendorName { get; set; }
        public string TagUID { get; set; }
        public string StatusDesc { get; set; }
    }
}
