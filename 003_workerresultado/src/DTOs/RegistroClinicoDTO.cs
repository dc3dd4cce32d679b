/*
 * Carries one clinical-record row from a query into memory, with each property bound to a result
 * column through its Column attribute, so the query must return columns with exactly those names.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.DTOs
{
    public class RegistroClinicoDTO
    {
        [Column("rcl_pac")]
        public int pacienteCodigo { get; set; }

        [Column("pac_nome")]
        public string pacienteNome { get; set; }

        [Column("rcl_tpcod")]
        public string classeTipo { get; set; }

        [Column("ctf_cod")]
        public string classeCodigo { get; set; }

        [Column("ctf_nome")]
        public string classeNome { get; set; }

        [Column("rcl_cod")]
        public string servicoCodigo { get; set; }

        [Column("smk_nome")]
        public string servicoNome { get; set; }

        /// <summary>
        /// Category, service-order series, number and date are nullable, so a row without an order
        /// or category still loads. The integer and date fields without ? need a value in every
        /// row.
        /// </summary>
        [Column("csmk_cod")]
        public int? categoriaCodigo { get; set; }

        [Column("csmk_desc")]
        public string categoriaNome { get; set; }

        [Column("rcl_osm_serie")]
        public short? atendimentoSerie { get; set; }

        [Column("rcl_osm")]
        public int? atendimentoNumero { get; set; }

        [Column("osm_dthr")]
        public DateTime? atendimentoData { get; set; }

        [Column("rcl_med")]
        public int prestadorCodigo { get; set; }

        [Column("psv_nome")]
        public string prestadorNome { get; set; }

        [Column("rcl_dthr")]
        public DateTime documentoData { get; set; }

        [Column("cdg_serie")]
        public int documentoSerie { get; set; }

        [Column("cdg_num")]
        public int documentoNumero { get; set; }

        [Column("rcl_stat")]
        public string documentoStatus { get; set; }

        [Column("cdg_texto")]
        public string base64 { get; set; }

        /// <summary>
        /// These two default to an empty string, so an instance built in code holds "" here rather
        /// than null.
        /// </summary>
        [Column("rcl_txt")]
        public string rcl_txt { get; set; } = string.Empty;

        [Column("smk_ld")]
        public string smk_ld { get; set; } = string.Empty;
    }
}
