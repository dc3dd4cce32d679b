/*
 * Holds one flattened result row read through DtoDb, where the type is registered keyless, so
 * instances come from queries and are never saved back. Each [Column] names the result column that
 * fills its property. When rows are loaded with raw SQL, the query must return a column for every
 * mapped property, or EF Core fails while building the objects. Several properties are named
 * differently from their columns, so binding follows the attribute, not the property name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.DTOs
{
    public class ResultadoFenretixDTO
    {
        [Column("cnesExecutor")]
        public string? cnesExecutor { get; set; }
        /// <summary>
        /// The column is osm_serie but the property is osmSerie. Renaming the column alias in a
        /// query breaks binding.
        /// </summary>
        [Column("osm_serie")]
        public short? osmSerie { get; set; }
        [Column("osm_num")]
        public int? osmNum { get; set; }
        [Column("statusLaudo")]
        public string statusLaudo { get; set; }
        [Column("codCategoria")]
        public string? codCategoria { get; set; }
        [Column("descricaoCategoria")]
        public string? descricaoCategoria { get; set; }
        [Column("ListasExamesAbreviados")]
        public string ListasExamesAbreviados { get; set; }
        [Column("cpfPaciente")]
        public string cpfPaciente { get; set; }
        [Column("dataHoraResultado")]
        public DateTime? dataHoraResultado { get; set; }
        /// <summary>
        /// Requesting professionals come as up to three numbered groups of id, CRM and name. The
        /// first group has no suffix, and each field is nullable.
        /// </summary>
        [Column("idProfissionalSolicitante")]
        public int? idProfissionalSolicitante { get; set; }
        [Column("crmSolicitante")]
        public int? crmSolicitante { get; set; }
        [Column("nomeSolicitantenome")]
        public string nomeSolicitantenome { get; set; }
        [Column("idProfissionalSolicitante2")]
        public int? idProfissionalSolicitante2 { get; set; }
        [Column("crmSolicitante2")]
        public int? crmSolicitante2 { get; set; }
        [Column("nomeSolicitantenome2")]
        public string? nomeSolicitantenome2 { get; set; }
        [Column("idProfissionalSolicitante3")]
        public int? idProfissionalSolicitante3 { get; set; }
        [Column("crmSolicitante3")]
        public int? crmSolicitante3 { get; set; }
        [Column("nomeSolicitantenome3")]
        public string? nomeSolicitantenome3 { get; set; }
        [Column("idProfissionalExecutante")]
        public int? idProfissionalExecutante { get; set; }
        [Column("crmProfissionalExecutante")]
        public int? crmProfissionalExecutante { get; set; }
        [Column("nomeProfissionalExecutante")]
        public string nomeProfissionalExecutante { get; set; }
        [Column("linkPDF")]
        public string linkPDF { get; set; }
        [Column("tipoArquivo")]
        public string tipoArquivo { get; set; }
        [Column("idAtendimentoSistemaOrigem")]
        public string idAtendimentoSistemaOrigem { get; set; }
        [Column("statusSolicitacao")]
        public string statusSolicitacao { get; set; }
        [Column("categoriaSolicitacao")]
        public string categoriaSolicitacao { get; set; }
        [Column("descricaoExamesAbreviados")]
        public string descricaoExamesAbreviados { get; set; }
        [Column("codigoTuss")]
        public string codigoTuss { get; set; }
        [Column("codigoInterno")]
        public string codigoInterno { get; set; }
        [Column("descricaoExames")]
        public string descricaoExames { get; set; }
        [Column("dataSolicitacao")]
        public DateTime? dataSolicitacao { get; set; }
        [Column("pac_reg")]
        public int? pacReg { get; set; }
        /// <summary>
        /// Large text travels inline with each row. If this holds Base64 text, it is about 4
        /// characters per 3 bytes of file, so a 300 KB PDF gives about 400 KB.
        /// </summary>
        [Column("conteudoPdfBase64")]
        public string? conteudoPdfBase64 { get; set; }
        /// <summary>
        /// The property is named resp_num while its column is rsp_num. ResultadoFenretixImagemDTO
        /// names the same column rsp_num, so code handling both types must use the two different
        /// names.
        /// </summary>
        [Column("rsp_num")]
        public int? resp_num { get; set; }
        [Column("tipo_envio")]
        public string? tipo_envio { get; set; }
    }
}
