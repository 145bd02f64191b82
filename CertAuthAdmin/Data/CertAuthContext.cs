/*
 * An Entity Framework Core context that exposes users, collectors, items, vendors, RFID tags and
 * the lookup tables as sets. Its only model setting beyond the conventions gives vendor credit
 * limits a fixed decimal precision.
 */
using CertAuth.Domain;
using Microsoft.EntityFrameworkCore;

namespace CertAuth.Data
{
    public class CertAuthContext : DbContext
    {
        public CertAuthContext(DbContextOptions<CertAuthContext> options) : base(options)
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Collectors> Collectors { get; set; }
        public DbSet<Items> Items { get; set; }
        public DbSet<VendorMstr> VendorMstr { get; set; }
        public DbSet<RFIDTagMstr> RFIDTagMstr { get; set; }
        public DbSet<TableDtl> TableDtl { get; set; }
        public DbSet<TableMstr> TableMstr { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This stores CreditLimit with two decimal places and up to 16 digits before the
            // point, instead of the provider's default for decimal.
            modelBuilder.Entity<VendorMstr>().Property(v => v.CreditLimit).HasPrecision(18, 2);
        }
    }
}
