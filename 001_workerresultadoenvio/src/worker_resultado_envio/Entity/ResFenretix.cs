/*
 * Result-dispatch row saved by ResFenretixService. Its initializers give a new row pending status
 * P, profile L, a timestamp taken at construction, and zero for rsp_hsp and rsp_cth.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado_envio.Entity
{
    /// <summary>
    /// Primary key is (rsp_pac, rsp_num); rsp_num is assigned by ResFenretixService.AddItem.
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
        
        [Column("rsp_mensagem")]
        public string? rsp_mensagem { get; set; }
        
        [Column("rsp_usr_login")]
        public string? rsp_usr_login { get; set; }
        
        /// <summary>
        /// Holds the NWA ids of the request and response payloads, written by SetStatus.
        /// </summary>
        [Column("rsp_nwa_id_envio")]
        public int? rsp_nwa_id_envio { get; set; }
        
        [Column("rsp_nwa_id_retorno")]
        public int? rsp_nwa_id_retorno { get; set; }
        
        [Column("rsp_ntentativa")]
        public int rsp_ntentativa { get; set; }
        
        [Column("rsp_dthr_envio")]
        public DateTime? rsp_dthr_envio { get; set; }
        
        [Column("rsp_dthr_reenvio")]
        public DateTime? rsp_dthr_reenvio { get; set; }

        [Column("rsp_hsp")]
        public int? rsp_hsp { get; set; } = 0;

        [Column("rsp_cth")]
        public int? rsp_cth { get; set; } = 0;

        /// <summary>
        /// Set when the object is built; AddItem replaces it only if a caller has reset it to
        /// default.
        /// </summary>
        [Column("rsp_dthr")]
        public DateTime rsp_dthr { get; set; } = DateTime.Now;

        /// <summary>
        /// SetStatus stamps rsp_dthr_envio whenever it sets this field to P.
        /// </summary>
        [Column("rsp_status")]
        public string rsp_status { get; set; } = "P"; 

        [Column("rsp_perfil")]
        public string rsp_perfil { get; set; } = "L"; // L - Laboratório, I - Imagem

    }
}
