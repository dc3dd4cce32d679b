/*
 * Describes one LWL log row. It records when the row was written and by which login, the URL and
 * method, the ids of two Nwa rows, and optional osm, origin, version and table/key references.
 * Column names and lengths come from the attributes here. LwlDb repeats some of them in fluent
 * form, and the fluent form wins where both apply.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado_envio.Entity.worker_resultado.Entity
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
        /// LwlDb also marks this column required and fixed at 10 characters, whereas the attribute
        /// here only caps its length.
        /// </summary>
        [Column("LWL_USR_LOGIN")]
        [StringLength(10)]
        public string LwlUsrLogin { get; set; }
        [Column("LWL_GR_SES_ID")]
        public int LwlGrSesId { get; set; }
        [Column("LWL_URL")]
        [StringLength(200)]
        public string? LwlUrl { get; set; }
        [Column("LWL_METHOD")]
        [StringLength(100)]
        public string? LwlMethod { get; set; }
        /// <summary>
        /// These are non-nullable int foreign keys with restrict-on-delete. Each log row needs both
        /// ids to refer to existing Nwa rows, or needs NwaEnvio/NwaRetorno set so EF Core can fill
        /// the ids in when saving.
        /// </summary>
        [Column("LWL_NWA_ID_ENVIO")]
        public int LwlNwaIdEnvio { get; set; }
        [Column("LWL_NWA_ID_RETORNO")]
        public int LwlNwaIdRetorno { get; set; }
        [Column("LWL_B2B_PADRAO")]
        [StringLength(10)]
        public string? LwlB2bPadrao { get; set; }
        /// <summary>
        /// Both osm fields are nullable, so a log row can exist without an osm reference.
        /// </summary>
        [Column("LWL_OSM_SERIE")]
        public short? LwlOsmSerie { get; set; }
        [Column("LWL_OSM_NUM")]
        public int? LwlOsmNum { get; set; }
        [Column("LWL_MSG", TypeName = "text")]
        public string? LwlMsg { get; set; }
        [Column("LWL_NUM_ORIGEM")]
        [StringLength(100)]
        public string? LwlNumOrigem { get; set; }
        [Column("LWL_VERSAO")]
        [StringLength(20)]
        public string? LwlVersao { get; set; }
        /// <summary>
        /// These two column names are written in lower case, unlike the others in this class.
        /// </summary>
        [Column("lwl_smm_num")]
        public int? LwlSmmNum { get; set; }
        [Column("lwl_ind_pdf")]
        [StringLength(1)]
        public string? LwlIndPdf { get; set; }
        [Column("LWL_RCL_COD")]
        [StringLength(8)]
        public string LwlRclCod { get; set; }
        [Column("LWL_TABELA")]
        [StringLength(50)]
        public string? LwlTabela { get; set; }
        [Column("LWL_CHAVE")]
        [StringLength(100)]
        public string? LwlChave { get; set; }

        /// <summary>
        /// null! only silences nullable warnings. The navigation stays null until EF Core loads it
        /// or the caller assigns it.
        /// </summary>
        [ForeignKey("LwlNwaIdEnvio")]
        public virtual Nwa NwaEnvio { get; set; } = null!;
        [ForeignKey("LwlNwaIdRetorno")]
        public virtual Nwa NwaRetorno { get; set; } = null!;
    }
}
