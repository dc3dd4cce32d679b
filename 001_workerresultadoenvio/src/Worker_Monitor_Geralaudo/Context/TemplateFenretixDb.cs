/*
 * Entity Framework Core context over the TEMPLATE_FENRETIX table. The database provider comes from
 * the options passed in, and OnModelCreating declares a three-column composite key and explicit
 * column names.
 */
using Microsoft.EntityFrameworkCore;
using Worker_Monitor_Geralaudo.Entity;
using Oracle.EntityFrameworkCore;

namespace Worker_Monitor_Geralaudo.Context
{
    public class TemplateFenretixDb : DbContext
    {
        

        public TemplateFenretixDb(DbContextOptions<TemplateFenretixDb> options)
            : base(options) { }

        /// <summary>
        /// Queries on this set use the key and column mapping configured in OnModelCreating.
        /// </summary>
        public DbSet<TemplateFenretix> TemplateFenretix { get; set; }
            
        

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<TemplateFenretix>(b =>
            {
                b.ToTable("TEMPLATE_FENRETIX");

                // Chave composta EXATAMENTE como no script
                b.HasKey(e => new { e.TP_PIN_INT_COD, e.TP_PIN_CONFIG, e.TP_VERSAO });

                // Força o nome de coluna físico na query
                b.Property(e => e.TP_PIN_INT_COD).HasColumnName("TP_PIN_INT_COD");
                // These names repeat the entity's [Column] attributes; where fluent and attribute
                // settings differ, the fluent configuration here wins.
                b.Property(e => e.TP_PIN_CONFIG).HasColumnName("TP_PIN_CONFIG");
                b.Property(e => e.TP_VERSAO).HasColumnName("TP_VERSAO");
                b.Property(e => e.TP_TEMPLATE).HasColumnName("TP_TEMPLATE");
                b.Property(e => e.TP_DTHR).HasColumnName("TP_DTHR");
            });

 

        }

    }
}
