/*
 * Receives one row of a laboratory-result query that mixes service-order, exam, patient and
 * professional columns. Every property is nullable except the file type.
 */
namespace worker_resultado.Entity
{
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Each property binds to the result column named in its Column attribute, so the query must
    /// produce every one of these names.
    /// </summary>
    public class ResultadoLaboratrio
    {
        [Column("smm_str")]
        public string? SmmStr { get; set; }

        [Column("str_cod")]
        public string? StrCod { get; set; }

        [Column("emp_cnes")]
        public string? EmpCnes { get; set; }

        [Column("osm_serie")]
        public short? OsmSerie { get; set; }

        [Column("osm_num")]
        public int? OsmNum { get; set; }

        [Column("smm_num")]
        public int? SmmNum { get; set; }

        [Column("rcl_stat")]
        public string? RclStat { get; set; }

        [Column("smm_cod")]
        public string? SmmCod { get; set; }

        [Column("smk_abrev")]
        public string? SmkAbrev { get; set; }

        [Column("pac_numcpf")]
        public string? PacNumCpf { get; set; }

        [Column("smm_dthr_lanc")]
        public DateTime? SmmDthrLanc { get; set; }

        [Column("psv_crm")]
        public int? PsvCrm { get; set; }

        [Column("psv_nome")]
        public string? PsvNome { get; set; }

        /// <summary>
        /// The column names from here on, apart from smm_pre_ccv and osm_dthr, are in camel case,
        /// so the query must return them under exactly these spellings.
        /// </summary>
        [Column("tipoDocumento")]
        public string? TipoDocumento { get; set; }

        [Column("idOS")]
        public string? IdOS { get; set; }

        [Column("statusSolicitacao")]
        public string? StatusSolicitacao { get; set; }

        [Column("categoriaSolicitacao")]
        public string? CategoriaSolicitacao { get; set; }

        [Column("smm_pre_ccv")]
        public string? SmmPreCcv { get; set; }

        [Column("descricaoExames")]
        public string? DescricaoExames { get; set; }

        [Column("osm_dthr")]
        public DateTime? OsmDthr { get; set; }

        /// <summary>
        /// TipoArquivo is the only property here declared non-nullable.
        /// </summary>
        [Column("tipoArquivo")]
        public string TipoArquivo { get; set; }


    }

}
