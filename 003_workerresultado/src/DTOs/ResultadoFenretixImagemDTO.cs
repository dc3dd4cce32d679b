/*
 * Holds a second shape of flattened result row, read through DtoDb like ResultadoFenretixDTO and
 * sharing many of its columns. It adds procedure and complementary descriptions, a request intent
 * and the rcl_dthr timestamp. Requesters carry CPFs instead of profissional ids. Each [Column]
 * names the query column that fills its property.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.DTOs
{
    /// <summary>
    /// [Keyless] makes the type query-only in any context, even one that does not call HasNoKey for
    /// it.
    /// </summary>
    [Keyless]
    public class ResultadoFenretixImagemDTO
    {
        [Column("cnesExecutor")]
        public string? cnesExecutor { get; set; }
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
        [Column("codigoTuss")]
        public string codigoTuss { get; set; }
        [Column("codigoInterno")]
        public string? codigoInterno { get; set; }
        [Column("descricaoProcedimento")]
        public string descricaoProcedimento { get; set; }
        [Column("descricaoComplementar")]
        public string descricaoComplementar { get; set; }
        [Column("cpfPaciente")]
        public string cpfPaciente { get; set; }
        [Column("dataHoraResultado")]
        public DateTime? dataHoraResultado { get; set; }
        [Column("crmProfissionalExecutante")]
        public int? crmProfissionalExecutante { get; set; }
        [Column("nomeProfissionalExecutante")]
        public string? nomeProfissionalExecutante { get; set; }
        [Column("tipoArquivo")]
        public string tipoArquivo { get; set; }
        [Column("idAtendimentoSistemaOrigem")]
        public string idAtendimentoSistemaOrigem { get; set; }
        [Column("statusSolicitacao")]
        public string statusSolicitacao { get; set; }
        [Column("intentSolicitacao")]
        public string? intentSolicitacao { get; set; }
        [Column("categoriaSolicitacao")]
        public string categoriaSolicitacao { get; set; }
        [Column("dataSolicitacao")]
        public DateTime? dataSolicitacao { get; set; }
        /// <summary>
        /// Requesters come as three numbered groups of CRM, CPF and name. Unlike
        /// ResultadoFenretixDTO, there is no profissional id and the name columns use
        /// nomeSolicitante.
        /// </summary>
        [Column("crmSolicitante")]
        public int? crmSolicitante { get; set; }
        [Column("cpfSolicitante")]
        public string? cpfSolicitante { get; set; }
        [Column("nomeSolicitante")]
        public string? nomeSolicitante { get; set; }
        [Column("crmSolicitante2")]
        public int? crmSolicitante2 { get; set; }
        [Column("cpfSolicitante2")]
        public string? cpfSolicitante2 { get; set; }
        [Column("nomeSolicitante2")]
        public string? nomeSolicitante2 { get; set; }
        [Column("crmSolicitante3")]
        public int? crmSolicitante3 { get; set; }
        [Column("cpfSolicitante3")]
        public string? cpfSolicitante3 { get; set; }
        [Column("nomeSolicitante3")]
        public string? nomeSolicitante3 { get; set; }
        [Column("pac_reg")]
        public int? pacReg { get; set; }
        /// <summary>
        /// The property keeps the raw column name rcl_dthr, unlike most fields here.
        /// LaudoAssinadoSmartDb maps a column of the same name to dataDocumento.
        /// </summary>
        [Column("rcl_dthr")]
        public DateTime? rcl_dthr { get; set; }
        [Column("conteudoPdfBase64")]
        public string? conteudoPdfBase64 { get; set; }
        /// <summary>
        /// Here the property and the column are both rsp_num, while ResultadoFenretixDTO calls this
        /// value resp_num.
        /// </summary>
        [Column("rsp_num")]
        public int? rsp_num { get; set; }
        [Column("tipo_envio")]
        public string? tipo_envio { get; set; }
    }
}
