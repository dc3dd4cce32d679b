/*
 * Maps the pconnect_config table. Each row holds a base URL, an endpoint path, a key and an active
 * flag, and is identified by pconnect_config_id.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class PConnectDb : DbContext
    {
        public PConnectDb(DbContextOptions<PConnectDb> options) : base(options)
        {
        }
        public DbSet<PConnect> PConnect { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PConnect>(entity =>
            {
                entity.ToTable("pconnect_config");

                // The key property has no HasColumnName, so EF Core uses the property name
                // pconnect_config_id as the column name.
                entity.HasKey(e => e.pconnect_config_id);

                entity.Property(e => e.url)
                    .HasColumnName("pconnect_config_url");
                entity.Property(e => e.path)
                    .HasColumnName("pconnect_endpoint_path");
                entity.Property(e => e.key)
                    .HasColumnName("pconnect_config_key");
                // Nothing here filters on ind_ativo, so inactive rows are returned unless a query
                // filters them out.
                entity.Property(e => e.ind_ativo)
                    .HasColumnName("pconnect_config_ind_ativo");
            });
        }
    }
}
