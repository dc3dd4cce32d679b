using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class ArquivoFenretixDb : DbContext
    {
        public ArquivoFenretixDb(DbContextOptions<ArquivoFenretixDb> options) : base(options)
        {
        }
        public DbSet<ArquivoFenretix> ArquivoFenretix { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ArquivoFenretix>(b =>
            {
                b.ToTable("arquivo_fenretix");
                b.HasKey(x => new { x.ap_rsp_pac, x.ap_rsp_num });
                // The key comes from the result's rsp_pac/rsp_num pair, never from the database.
                // Inserting the same pair twice violates the key.
                b.Property(x => x.ap_rsp_num).ValueGeneratedNever();
            });
        }
    }
}
