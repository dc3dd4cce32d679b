/*
 * Entity Framework Core context that exposes ResultadoLaboratrio rows read from the osm relation
 * and maps each property to an explicitly named column. The entity is keyed by series, number and
 * smm_num, so one series and number pair can yield several rows, one per smm_num.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.Entity;

namespace worker_resultado.Context
{
    public class ResultadoLaboratorioDb : DbContext
    {
        public ResultadoLaboratorioDb(DbContextOptions<ResultadoLaboratorioDb> options) : base(options)
        {
        }

        public DbSet<ResultadoLaboratrio> ResultadosLaboratorio { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Mapeamento para a view
            modelBuilder.Entity<ResultadoLaboratrio>(entity =>
            {
                entity.ToTable("osm");  // Definindo o nome da view no banco
                // EF Core uses this composite key for identity tracking, so in tracked queries two
                // source rows that share all three values resolve to a single instance; the key
                // must therefore be unique in the source.
                entity.HasKey(e => new { e.OsmSerie, e.OsmNum, e.SmmNum });

                entity.Property(e => e.SmmStr).HasColumnName("smm_str");
                entity.Property(e => e.StrCod).HasColumnName("str_cod");
                entity.Property(e => e.EmpCnes).HasColumnName("emp_cnes");
                entity.Property(e => e.OsmSerie).HasColumnName("osm_serie");
                entity.Property(e => e.OsmNum).HasColumnName("osm_num");
                entity.Property(e => e.SmmNum).HasColumnName("smm_num");
                entity.Property(e => e.RclStat).HasColumnName("rcl_stat");
                entity.Property(e => e.SmmCod).HasColumnName("smm_cod");
                // IsRequired(false) lets this column be null; SmkAbrev and SmmPreCcv are the only
                // properties explicitly marked optional in this mapping.
                entity.Property(e => e.SmkAbrev).HasColumnName("smk_abrev").IsRequired(false);
                entity.Property(e => e.PacNumCpf).HasColumnName("pac_numcpf");
                entity.Property(e => e.SmmDthrLanc).HasColumnName("smm_dthr_lanc");
                entity.Property(e => e.PsvCrm).HasColumnName("psv_crm");  //numero conselho profissional
                entity.Property(e => e.PsvNome).HasColumnName("psv_nome");
                // From here on the column names are camelCase rather than snake_case, and
                // HasColumnName passes them through exactly as written.
                entity.Property(e => e.TipoDocumento).HasColumnName("tipoDocumento");
                entity.Property(e => e.IdOS).HasColumnName("idOS");
                entity.Property(e => e.StatusSolicitacao).HasColumnName("statusSolicitacao");
                entity.Property(e => e.CategoriaSolicitacao).HasColumnName("categoriaSolicitacao");
                entity.Property(e => e.SmmPreCcv).HasColumnName("smm_pre_ccv").IsRequired(false);
                entity.Property(e => e.DescricaoExames).HasColumnName("descricaoExames");
                entity.Property(e => e.OsmDthr).HasColumnName("osm_dthr");
                entity.Property(e => e.TipoArquivo).HasColumnName("tipoArquivo");

            });
        }
    }
}
