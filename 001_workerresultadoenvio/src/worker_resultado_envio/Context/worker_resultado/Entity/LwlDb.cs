/*
 * Maps Lwl log rows together with their two links to Nwa rows. OnModelCreating adds a required,
 * fixed-length login on top of the attributes declared on Lwl. It also sets restrict-on-delete
 * rules for both Nwa references, so an Nwa row cannot be deleted while a log row still points at
 * it.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Entity.worker_resultado.Entity;

namespace worker_resultado_envio.Context.worker_resultado.Entity;

public class LwlDb : DbContext
{
    public LwlDb(DbContextOptions<LwlDb> options)
        : base(options)
    {
    }

    public DbSet<Lwl> Lwls { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Fluent settings made after this call take precedence over the data-annotation attributes
        // on Lwl where both apply.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<Lwl>(entity =>
        {
            entity.HasKey(e => e.LwlId);

            // IsFixedLength asks for a fixed-length 10-character column type instead of a variable
            // one. Shorter logins may therefore be read back padded with spaces, depending on the
            // provider.
            entity.Property(e => e.LwlUsrLogin)
                .IsRequired()
                .IsFixedLength()
                .HasMaxLength(10);

            // Configure string length for other properties
            entity.Property(e => e.LwlUrl).HasMaxLength(200);
            entity.Property(e => e.LwlMethod).HasMaxLength(100);
            entity.Property(e => e.LwlB2bPadrao).HasMaxLength(10);
            entity.Property(e => e.LwlNumOrigem).HasMaxLength(100);
            entity.Property(e => e.LwlVersao).HasMaxLength(20);
            entity.Property(e => e.LwlIndPdf).HasMaxLength(1);
            entity.Property(e => e.LwlRclCod).HasMaxLength(8);
            entity.Property(e => e.LwlTabela).HasMaxLength(50);
            entity.Property(e => e.LwlChave).HasMaxLength(100);

            // Configure foreign keys with Restrict behavior
            entity.HasOne(e => e.NwaEnvio)
                .WithMany()
                .HasForeignKey(e => e.LwlNwaIdEnvio)
                .OnDelete(DeleteBehavior.Restrict);

            // This is the same rule for the second reference, through LwlNwaIdRetorno.
            entity.HasOne(e => e.NwaRetorno)
                .WithMany()
                .HasForeignKey(e => e.LwlNwaIdRetorno)
                .OnDelete(DeleteBehavior.Restrict);
        });
    }
}
