/*
 * Holds one res_fenretix row as plain properties, with a Column attribute naming each column.
 * ResFenretixDb adds the composite key and some column types on top of these attributes.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Worker_Monitor_Geralaudo.Entity
{
    /// <summary>
    /// One row of res_fenretix, keyed by (rsp_pac, rsp_num). Defaults apply only to new instances.
    /// </summary>
    public class ResFenretix
    {
        [Column("rsp_pac")]
        public int? rsp_pac { get; set; }
        
        [Column("rsp_num")]
        public int? rsp_num { get; set; }

        [Column("rsp_osm_serie")]
        public short? rsp_osm_serie { get; set; }

        [Column("rsp_osm_num")]
        public int? rsp_osm_num { get; set; }

        [Column("rsp_dthr_geracao")]
        public DateTime? rsp_dthr_geracao { get; set; }

        [Column("rsp_hsp")]
        public int? rsp_hsp { get; set; } = 0; // SMALLINT

        [Column("rsp_cth")]
        public int? rsp_cth { get; set; } = 0;

        /// <summary>
        /// New rows get their creation time here. AddItem fills rsp_dthr again only when a caller
        /// has set it to null, and the timeout UPDATE compares this value against its cutoff.
        /// </summary>
        [Column("rsp_dthr")]
        public DateTime? rsp_dthr { get; set; } = DateTime.Now;

        /// <summary>
        /// New rows start in status P. The timeout query in ResFenretixService touches only rows in
        /// M or I, and Worker moves those rows to E.
        /// </summary>
        [Column("rsp_status")]
        public string rsp_status { get; set; } = "P";

        [Column("rsp_mensagem")]
        public string rsp_mensagem { get; set; }

        [Column("rsp_usr_login")]
        public string rsp_usr_login { get; set; }

        [Column("rsp_nwa_id_envio")]
        public int? rsp_nwa_id_envio { get; set; }

        [Column("rsp_nwa_id_retorno")]
        public int? rsp_nwa_id_retorno { get; set; }

        [Column("rsp_dthr_reenvio")]
        public DateTime? rsp_dthr_reenvio { get; set; }

        [Column("rsp_ntentativa")]
        public int? rsp_ntentativa { get; set; } = 0;

        [Column("rsp_perfil")]
        public string rsp_perfil { get; set; } = "L";
    }
}
