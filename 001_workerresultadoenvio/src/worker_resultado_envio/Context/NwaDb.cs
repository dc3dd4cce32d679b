/*
 * Maps the nwa table, which holds a description and an XML body for each NWA_ID. Lwl rows in LwlDb
 * point at these rows through two foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Context;

public class NwaDb : DbContext
{
    public NwaDb(DbContextOptions<NwaDb> options)
        : base(options)
    {
    }


    public DbSet<Nwa> Nwa { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Nwa>(entity =>
        {
            entity.ToTable("nwa");
            
            // Rows are identified by NWA_ID alone.
            entity.HasKey(e => e.NwaId);
            
            entity.Property(e => e.NwaId).HasColumnName("NWA_ID");
            entity.Property(e => e.NwaDescricao).HasColumnName("NWA_DESCRICAO");
            entity.Property(e => e.NwaXml).HasColumnName("NWA_XML");
        });
    }
}
