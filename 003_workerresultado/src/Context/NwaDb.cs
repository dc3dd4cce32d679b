/*
 * Maps the nwa table to Nwa. Each row has one NWA_ID key, a description and an XML column, each
 * mapped explicitly to its upper-case name.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class NwaDb : DbContext
    {
        public NwaDb(DbContextOptions<NwaDb> options) : base(options)
        {
        }

        public DbSet<Nwa> Nwa { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Nwa>(entity =>
            {
                entity.ToTable("nwa");
                // Because the key is a single column, the context tracks only one Nwa instance per
                // NWA_ID value.
                entity.HasKey(e => e.NwaId);

                entity.Property(e => e.NwaId)
                    .HasColumnName("NWA_ID");

                entity.Property(e => e.NwaDescricao)
                    .HasColumnName("NWA_DESCRICAO");

                entity.Property(e => e.NwaXml)
                    .HasColumnName("NWA_XML");
            });
        }
    }
}
