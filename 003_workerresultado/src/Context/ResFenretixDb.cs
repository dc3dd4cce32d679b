/*
 * Entity Framework Core context that maps the ResFenretix entity to the res_fenretix table, with
 * explicit column names and, for the key and rsp_hsp columns, explicit types.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context;

public class ResFenretixDb : DbContext
{
    public ResFenretixDb(DbContextOptions<ResFenretixDb> options) : base(options)
    {
    }

    public DbSet<ResFenretix> ResFenretix { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ResFenretix>(b =>
        {
            b.ToTable("res_fenretix");
            // The key is composite, so a row is identified by the rsp_pac and rsp_num pair, and
            // the same rsp_num may repeat under different rsp_pac values.
            b.HasKey(e => new { e.rsp_pac, e.rsp_num });

            b.Property(e => e.rsp_pac).HasColumnName("rsp_pac").HasColumnType("int");
            b.Property(e => e.rsp_num).HasColumnName("rsp_num").HasColumnType("int");
            // Because the column is typed smallint, stored values must fall between -32768 and
            // 32767.
            b.Property(e => e.rsp_hsp).HasColumnName("rsp_hsp").HasColumnType("smallint");
            b.Property(e => e.rsp_status).HasColumnName("rsp_status");
            b.Property(e => e.rsp_mensagem).HasColumnName("rsp_mensagem");
            b.Property(e => e.rsp_nwa_id_envio).HasColumnName("rsp_nwa_id_envio");
            b.Property(e => e.rsp_nwa_id_retorno).HasColumnName("rsp_nwa_id_retorno");
            b.Property(e => e.rsp_dthr).HasColumnName("rsp_dthr");
        });
    }
}
