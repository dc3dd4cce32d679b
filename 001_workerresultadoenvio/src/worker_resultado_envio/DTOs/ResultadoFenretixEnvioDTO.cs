/*
 * Carries one row of a query result. It holds the rsp_pac/rsp_num pair that also keys
 * res_fenretix, the osm series and number, the profile and cnv codes, and optional JSON and base64
 * payloads.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace worker_resultado_envio.DTOs
{
    public class ResultadoFenretixEnvioDTO
    {
        public int rsp_pac { get; set; }
        public int rsp_num { get; set; }
        /// <summary>
        /// Nullable&lt;Int16&gt; is the same type as short?.
        /// </summary>
        public Nullable<Int16> rsp_osm_serie { get; set; }
        public int rsp_osm_num { get; set; }
        public string rsp_perfil { get; set; }
        public string osm_cnv { get; set; }
        public string? json_envio { get; set; }
        public string? base64_envio { get; set; }
    }
}
