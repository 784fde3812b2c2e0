/*
 * Maps two PostgreSQL sources through Entity Framework Core: shipment rows, which have no key, and
 * name-value variables keyed by Name. The connection string is looked up under the name
 * EzLabelEntities in the application's configuration file each time a context instance is
 * configured.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace EzLabel
{
    public class EzLabelEntities : DbContext
    {
        public DbSet<vw_bus_shipments_AustraliaPost> vw_bus_shipments_AustraliaPost { get; set; }
        public DbSet<Core_Variables> Core_Variables { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A name missing from the configuration file gives a null entry, so this line then
            // throws NullReferenceException.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["EzLabelEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<vw_bus_shipments_AustraliaPost>().HasNoKey();
            modelBuilder.Entity<Core_Variables>().HasKey(a => a.Name);
        }
    }

    public class vw_bus_shipments_AustraliaPost
    {
        public string Hawb_No { get; set; }
        public DateTime? Shipment_Date { get; set; }
        public decimal? Total_Weight { get; set; }
        public string Status { get; set; }
        public string Hub { get; set; }
        public bool? IsMetro { get; set; }
    }

    public class Core_Variables
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
