/*
 * Reads shipment checkpoint events from PostgreSQL through Entity Framework Core, using the
 * connection string named IXM_OperationEntities. Rows have no key, so they can be queried but are
 * not change-tracked, and a HAWB_NO may repeat across rows.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace IXM_OperationModels
{
    public class IXM_OperationEntities : DbContext
    {
        public DbSet<OP_HAWB_TRANS> OP_HAWB_TRANS { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["IXM_OperationEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OP_HAWB_TRANS>().HasNoKey();
        }
    }

    public class OP_HAWB_TRANS
    {
        public string HAWB_NO { get; set; }
        public string CHECKPOINT_CODE { get; set; }
        public string XR2_AGENT_CODE { get; set; }
        /// <summary>
        /// Not nullable, so a NULL in this column makes reading that row throw.
        /// </summary>
        public DateTime TRANS_DATETIME { get; set; }
    }
}
