/*
 * Reads FenretixConnect settings as keyless rows and maps config and valor onto the pin_config and
 * pin_valor columns. No table name is given, so EF Core's default naming picks the table.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class FenretixConnectDb : DbContext
    {
        public FenretixConnectDb(DbContextOptions<FenretixConnectDb> options) : base(options)
        {
        }
        public DbSet<FenretixConnect> FenretixConnect { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FenretixConnect>(entity =>
            {
                // With no key, these rows are read-only to EF Core, and duplicate rows are
                // returned as they are.
                entity.HasNoKey();

                entity.Property(e => e.its_codigo)
                      .HasColumnName("its_codigo");

                entity.Property(e => e.config)
                      .HasColumnName("pin_config");

                entity.Property(e => e.valor)
                      .HasColumnName("pin_valor");
            });
        }
    }
}
