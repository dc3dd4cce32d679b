/*
 * Maps rows of the LWL table. Each row records a time, login, URL and method, has two required
 * links to Nwa rows, and carries optional order, source and document fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.Entity.worker_resultado.Entity
{

    [Table("LWL")]
    public class Lwl
    {
        [Key]
        [Column("LWL_ID")]
        public int LwlId { get; set; }

        [Column("LWL_DTHR")]
        public DateTime LwlDthr { get; set; }

        /// <summary>
        /// A non-nullable string initialized with null! must be given a value before saving.
        /// StringLength sets the maximum length EF Core uses for the column, for example 10
        /// characters for the login.
        /// </summary>
        [Column("LWL_USR_LOGIN")]
        [StringLength(10)]
        public string LwlUsrLogin { get; set; } = null!;

        [Column("LWL_GR_SES_ID")]
        public int LwlGrSesId { get; set; }

        [Column("LWL_URL")]
        [StringLength(200)]
        public string LwlUrl { get; set; } = null!;

        [Column("LWL_METHOD")]
        [StringLength(100)]
        public string LwlMethod { get; set; } = null!;

        /// <summary>
        /// Because these foreign keys are non-nullable, both Nwa relationships are required in the
        /// EF Core model.
        /// </summary>
        [Column("LWL_NWA_ID_ENVIO")]
        public int LwlNwaIdEnvio { get; set; }

        [Column("LWL_NWA_ID_RETORNO")]
        public int LwlNwaIdRetorno { get; set; }

        [Column("LWL_B2B_PADRAO")]
        [StringLength(10)]
        public string? LwlB2bPadrao { get; set; }

        [Column("LWL_OSM_SERIE")]
        public short? LwlOsmSerie { get; set; }

        [Column("LWL_OSM_NUM")]
        public int? LwlOsmNum { get; set; }

        // TEXT no SQL Server -> string? no C#
        [Column("LWL_MSG", TypeName = "text")]
        public string? LwlMsg { get; set; }

        [Column("LWL_NUM_ORIGEM")]
        [StringLength(100)]
        public string? LwlNumOrigem { get; set; }

        [Column("LWL_VERSAO")]
        [StringLength(20)]
        public string? LwlVersao { get; set; }

        [Column("lwl_smm_num")]
        public int? LwlSmmNum { get; set; }

        [Column("lwl_ind_pdf")]
        [StringLength(1)]
        public string? LwlIndPdf { get; set; }

        [Column("LWL_RCL_COD")]
        [StringLength(8)]
        public string? LwlRclCod { get; set; }

        [Column("LWL_TABELA")]
        [StringLength(50)]
        public string? LwlTabela { get; set; }

        [Column("LWL_CHAVE")]
        [StringLength(100)]
        public string? LwlChave { get; set; }

        // Navegações
        [ForeignKey(nameof(LwlNwaIdEnvio))]
        public virtual Nwa? NwaEnvio { get; set; }

        /// <summary>
        /// Each navigation names its own foreign key, which EF Core needs because Lwl holds two
        /// references to Nwa. Both resolve against NwaId, which the naming convention makes the key
        /// of Nwa. They are virtual, so they can be lazy-loaded when lazy loading is enabled.
        /// </summary>
        [ForeignKey(nameof(LwlNwaIdRetorno))]
        public virtual Nwa? NwaRetorno { get; set; }
    }

}
