/*
 * Reads FenretixConnect rows as keyless entities, with config and valor read from the pin_config
 * and pin_valor columns.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Context;

public class FenretixConnectDb : DbContext
{
    public FenretixConnectDb(DbContextOptions<FenretixConnectDb> options)
        : base(options)
    {
    }

    public DbSet<FenretixConnect> FenretixConnect { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<FenretixConnect>(entity =>
        {
            // Without a key, EF Core cannot track these rows, so this context can read them but
            // cannot save changes to them.
            entity.HasNoKey();
            entity.Property(e => e.its_codigo).HasColumnName("its_codigo");
            entity.Property(e => e.config).HasColumnName("pin_config");
            entity.Property(e => e.valor).HasColumnName("pin_valor");
        });
    }
}
