/*
 * Entity Framework Core context for the Lwl entity, keyed by LwlId. It gives most string columns a
 * maximum length and makes the login a required fixed-length column. It also configures two
 * separate relationships to Nwa, one for sending and one for return, each with its own foreign key
 * and with restricted deletion.
 */
using Microsoft.EntityFrameworkCore;

namespace worker_resultado.Context.worker_resultado.Entity
{
    public class LwlDb : DbContext
    {
        public LwlDb(DbContextOptions<LwlDb> options) : base(options) { }

        public DbSet<global::worker_resultado.Entity.worker_resultado.Entity.Lwl> Lwls { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base configuration runs first so that the custom mappings below are applied on
            // top of the default conventions.
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<global::worker_resultado.Entity.worker_resultado.Entity.Lwl>(entity =>
            {
                entity.HasKey(e => e.LwlId);

                // Ajuste larguras conforme regras de negócio

                entity.Property(e => e.LwlUsrLogin).IsRequired().IsFixedLength().HasMaxLength(10);
                entity.Property(e => e.LwlUrl).HasMaxLength(200);
                entity.Property(e => e.LwlMethod).HasMaxLength(100);
                entity.Property(e => e.LwlB2bPadrao).HasMaxLength(10);
                entity.Property(e => e.LwlNumOrigem).HasMaxLength(100);
                entity.Property(e => e.LwlVersao).HasMaxLength(20);
                entity.Property(e => e.LwlIndPdf).HasMaxLength(1);
                entity.Property(e => e.LwlRclCod).HasMaxLength(8);
                entity.Property(e => e.LwlTabela).HasMaxLength(50);
                entity.Property(e => e.LwlChave).HasMaxLength(100);

                // WithMany() with no navigation leaves Nwa without a collection of Lwl; Restrict
                // stops an Nwa from being deleted while any Lwl references it through
                // LwlNwaIdEnvio.
                entity.HasOne<global::worker_resultado.Entity.Nwa>(e => e.NwaEnvio)
                  .WithMany() // Nwa não tem coleção reversa
                  .HasForeignKey(e => e.LwlNwaIdEnvio)
                  .OnDelete(DeleteBehavior.Restrict);

                // This is a second, independent relationship to the same entity through
                // LwlNwaIdRetorno, and the same delete restriction applies.
                entity.HasOne<global::worker_resultado.Entity.Nwa>(e => e.NwaRetorno)
                  .WithMany()
                  .HasForeignKey(e => e.LwlNwaIdRetorno)
                  .OnDelete(DeleteBehavior.Restrict);
            });
        }
    }
}
