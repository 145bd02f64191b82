/*
 * Header and detail records for lookup tables. TableDtl rows share a TableCode with their
 * TableMstr and add a DetailCode with short and long descriptions. The _WD subclasses add a status
 * description.
 */
using System;

namespace CertAuth.Domain
{
    // A lookup table.
    public class TableMstr
    {
        public int Id { get; set; }
        public string TableCode { get; set; }
        public string TableDescShort { get; set; }
        public string TableDescLong { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class TableMstr_WD : TableMstr
    {
        public string StatusDesc { get; set; }
    }

    // One code of a lookup table.
    public class TableDtl
    {
        public int Id { get; set; }
        /// <summary>
        /// TableCode links a detail row to its header only by value; no navigation property or
        /// foreign key is declared.
        /// </summary>
        public string TableCode { get; set; }
        public string DetailCode { get; set; }
        public string CodeDescShort { get; set; }
        public string CodeDescLong { get; set; }
        public string Status { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class TableDtl_WD : TableDtl
    {
        public string StatusDesc { get; set; }
    }
}
