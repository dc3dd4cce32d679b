/*
 * Gives EF Core access to Cnt rows. Each row is identified by its Tipo and Serie pair rather than
 * by a single column.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity.worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class CntDb : DbContext
    {
        public CntDb(DbContextOptions<CntDb> options) : base(options)
        {
        }
        public DbSet<Cnt> Cnts { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Two Cnt instances with equal Tipo and Serie count as the same entity, so one context
            // cannot track both.
            modelBuilder.Entity<Cnt>()
            .HasKey(c => new { c.Tipo, c.Serie });
            base.OnModelCreating(modelBuilder);
        }

    }
}
