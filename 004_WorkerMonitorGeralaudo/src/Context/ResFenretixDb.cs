/*
 * Maps the ResFenretix entity onto the res_fenretix table through an Entity Framework Core
 * context. Its options come in through the constructor, and ResFenretixService resolves one
 * context per DI scope to query or update rows through the ResFenretix set.
 */
using Microsoft.EntityFrameworkCore;
using Worker_Monitor_Geralaudo.Entity;

namespace Worker_Monitor_Geralaudo.Context
{
    public class ResFenretixDb : DbContext
    {
        public ResFenretixDb(DbContextOptions<ResFenretixDb> options) : base(options) { }

        public DbSet<ResFenretix> ResFenretix { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ResFenretix>(b =>
            {
                b.ToTable("res_fenretix");
                // The key order (rsp_pac, rsp_num) is the order in which SetStatus must pass its
                // values to Find. Columns not configured below still map through the entity's
                // Column attributes.
                b.HasKey(e => new { e.rsp_pac, e.rsp_num });
                b.Property(e => e.rsp_pac).HasColumnType("int").HasColumnName("rsp_pac");
                b.Property(e => e.rsp_num).HasColumnType("int").HasColumnName("rsp_num");
                b.Property(e => e.rsp_hsp).HasColumnName("rsp_hsp").HasColumnType("smallint");
                b.Property(e => e.rsp_status).HasColumnName("rsp_status");
                b.Property(e => e.rsp_mensagem).HasColumnName("rsp_mensagem");
                b.Property(e => e.rsp_nwa_id_envio).HasColumnName("rsp_nwa_id_envio");
                b.Property(e => e.rsp_nwa_id_retorno).HasColumnName("rsp_nwa_id_retorno");
                b.Property(e => e.rsp_dthr).HasColumnName("rsp_dthr");
                b.Property(e => e.rsp_dthr_geracao).HasColumnName("rsp_dthr_geracao");
            });
        }
    }
}
