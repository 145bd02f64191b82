/*
 * Plain data classes for collectors. The first is a collector record with address, contact details
 * and two display flags. The second is an empty subclass used as the row type of the collector
 * list. The third is a flat row that pairs a collector's names with one of their items and that
 * item's type, subtype, category and subcategory codes and descriptions.
 */
using System;

namespace CertAuth.Domain
{
    /// <summary>
    /// This type is mapped by the Collectors set of CertAuthContext, so its property names serve as
    /// column names by convention.
    /// </summary>
    public class Collectors
    {
        /// <summary>
        /// By EF Core convention Id is the primary key.
        /// </summary>
        public int Id { get; set; }
        public string UserKey { get; set; }
        public string CollectorFirstName { get; set; }
        public string CollectorLastName { get; set; }
        public string CollectorAddress1 { get; set; }
        public string CollectorAddress2 { get; set; }
        public string CollectorCity { get; set; }
        public string CollectorProvince { get; set; }
        public string CollectorCountry { get; set; }
        public string CollectorPostalCode { get; set; }
        public string EmailAddress { get; set; }
        public string CollectorPhone { get; set; }
        public string CollectorCellPhone { get; set; }
        /// <summary>
        /// DisplayName and DisplayEmail are bool flags; the text of the name is held separately in
        /// collectorDisplayName.
        /// </summary>
        public bool DisplayName { get; set; }
        public bool DisplayEmail { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
        public string collectorDisplayName { get; set; }
    }

    // A row of Collectors_GetAll.
    public class CollectorsLst : Collectors
    {
    }

    // One item of a collector (Collectors_ItemList_GetByCollectorID).
    public class CollectorItemsList
    {
        /// <summary>
        /// This row type has no Id and is not among the context's sets.
        /// </summary>
        public int CollectorID { get; set; }
        public string CollectorFirstName { get; set; }
        public string CollectorLastName { get; set; }
        public string collectorDisplayName { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public string ItemTypeDesc { get; set; }
        public string ItemSubType { get; set; }
        public string ItemSubTypeDesc { get; set; }
        public string Category { get; set; }
        public string CategoryDesc { get; set; }
        public string SubCategory { get; set; }
        public string SubCategoryDesc { get; set; }
    }
}
