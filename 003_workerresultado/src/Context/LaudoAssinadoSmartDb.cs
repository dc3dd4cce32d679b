/*
 * Maps LaudoAssinadoSmart onto the cdg table. A cdg_serie and cdg_num pair identifies each row,
 * and the other properties come from rcl_ and cdg_ columns.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class LaudoAssinadoSmartDb : DbContext
    {
        public LaudoAssinadoSmartDb(DbContextOptions<LaudoAssinadoSmartDb> options) : base(options)
        {
        }

        public DbSet<LaudoAssinadoSmart> LaudosAssinadosSmart { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LaudoAssinadoSmart>(entity =>
            {
                // Queries select every mapped column from cdg, including the rcl_ ones. If any of
                // those columns is absent from what cdg names in the database, the query fails.
                entity.ToTable("cdg");

                // The pair is unique per row, so two documents with the same series and number
                // cannot be tracked at once.
                entity.HasKey(e => new { e.cdgSerie, e.cdgNum });

                entity.Property(e => e.codPaciente)
                    .HasColumnName("rcl_pac");

                entity.Property(e => e.tipoExame)
                    .HasColumnName("rcl_tpcod");

                entity.Property(e => e.codExame)
                    .HasColumnName("rcl_cod");

                entity.Property(e => e.dataDocumento)
                    .HasColumnName("rcl_dthr");

                entity.Property(e => e.serie)
                    .HasColumnName("rcl_osm_serie");

                entity.Property(e => e.atendimento)
                    .HasColumnName("rcl_osm");

                entity.Property(e => e.codPrestador)
                    .HasColumnName("rcl_med");

                entity.Property(e => e.tipoDocumento)
                    .HasColumnName("cdg_titulo");

                // status holds the cdg_del_logica value as stored. Nothing in this mapping filters
                // rows by it.
                entity.Property(e => e.status)
                    .HasColumnName("cdg_del_logica");

                entity.Property(e => e.cdgSerie)
                    .HasColumnName("cdg_serie");

                entity.Property(e => e.cdgNum)
                    .HasColumnName("cdg_num");
            });
        }
    }
}
