/*
 * Maps the ini table. Each stored value in ini_valor is found by its ini_ing_cod and ini_cod pair.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class IniDb : DbContext
    {
        public IniDb(DbContextOptions<IniDb> options) : base(options)
        {
        }

        public DbSet<Ini> Ini { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Ini>(entity =>
            {
                entity.ToTable("ini");
                // Because the key has two parts, one ini_cod may repeat under different
                // ini_ing_cod values, but each pair must be unique.
                entity.HasKey(e => new { e.ini_ing_cod, e.ini_cod });

                entity.Property(e => e.ini_ing_cod)
                    .HasColumnName("ini_ing_cod");

                entity.Property(e => e.ini_cod)
                    .HasColumnName("ini_cod");

                entity.Property(e => e.ini_valor)
                    .HasColumnName("ini_valor");
            });
        }
    }
}
