/*
 * Maps the Cnt table through Entity Framework Core with a two-part key.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity.worker_resultado.Entity;

namespace worker_resultado_envio.Context;

public class CntDb : DbContext
{
    public CntDb(DbContextOptions<CntDb> options)
        : base(options)
    {
    }
    public DbSet<Cnt> Cnts { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Rows are identified by the Tipo and Serie pair together, so a lookup by Find needs both
        // values.
        modelBuilder.Entity<Cnt>()
            .HasKey(c => new { c.Tipo, c.Serie });
        base.OnModelCreating(modelBuilder);
    }
}
