/*
 * Maps the res_fenretix table. Its rows carry a status, a message, a timestamp and two nwa ids,
 * rsp_nwa_id_envio and rsp_nwa_id_retorno.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Context;

public class ResFenretixDb : DbContext
{
    public ResFenretixDb(DbContextOptions<ResFenretixDb> options)
        : base(options)
    {
    }

    public DbSet<ResFenretix> ResFenretix { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ResFenretix>(b =>
        {
            b.ToTable("res_fenretix");
            // The composite key is rsp_pac plus rsp_num. IResFenretixService.SetStatus takes this
            // same pair of values.
            b.HasKey(e => new { e.rsp_pac, e.rsp_num });

            b.Property(e => e.rsp_pac).HasColumnType("int").HasColumnName("rsp_pac");
            b.Property(e => e.rsp_num).HasColumnType("int").HasColumnName("rsp_num");
            // Because rsp_hsp is stored as smallint, its property has to fit in 16 bits. The two
            // key columns above are fixed to int.
            b.Property(e => e.rsp_hsp).HasColumnName("rsp_hsp").HasColumnType("smallint");
            b.Property(e => e.rsp_status).HasColumnName("rsp_status");
            b.Property(e => e.rsp_mensagem).HasColumnName("rsp_mensagem");
            b.Property(e => e.rsp_nwa_id_envio).HasColumnName("rsp_nwa_id_envio");
            b.Property(e => e.rsp_nwa_id_retorno).HasColumnName("rsp_nwa_id_retorno");
            b.Property(e => e.rsp_dthr).HasColumnName("rsp_dthr");
        });
    }
}
