/*
 * Turns flat ResultadoFenretixDTO rows into one OsResultadoDTO for each osmSerie/osmNum pair, with
 * the results sorted by serie and then by number. Within each group, the first row supplies the
 * header fields and the requesters, while all rows supply executors, exams, PDFs and the latest
 * result time. Executors are deduplicated across rows. Requesters come from three fixed slots
 * through AdicionarSolicitante. The distinct non-blank PDFs are combined into one Base64 document
 * by Base64PdfMerger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using worker_resultado.DTOs;
using static worker_resultado.DTOs.OsResultadosDTO;
using worker_resultado.Services;

namespace worker_resultado.Agrupadores
{
    public static class LaboratorioAgrupador
    {
        /// <summary>
        /// An empty input gives an empty list. GroupBy keeps the input order inside each group, so
        /// which row counts as "first" depends on how the caller ordered rPlans.
        /// </summary>
        public static List<OsResultadoDTO> Agrupar(List<ResultadoFenretixDTO> rPlans)
        {
            return rPlans
                .GroupBy(r => new { r.osmSerie, r.osmNum })
                .Select(g =>
                {
                    // Per-order fields that differ between rows are taken from this row only. The
                    // one exception is dataHoraResultado, which uses the group's maximum.
                    var first = g.First();

                    // Rows with no nonzero id, no nonzero CRM and a blank name are dropped. Null
                    // becomes 0 and names are trimmed before grouping, so id 5 with a padded name
                    // and id 5 with the same name unpadded make one executor. Zeros and empty
                    // names then turn back into null.
                    var profissionaisExecutantes = g
                        .Where(x =>
                            (x.idProfissionalExecutante.HasValue && x.idProfissionalExecutante != 0) ||
                            (x.crmProfissionalExecutante.HasValue && x.crmProfissionalExecutante != 0) ||
                            !string.IsNullOrWhiteSpace(x.nomeProfissionalExecutante))
                        .GroupBy(x => new
                        {
                            Id = x.idProfissionalExecutante.GetValueOrDefault(),
                            Crm = x.crmProfissionalExecutante.GetValueOrDefault(),
                            Nome = (x.nomeProfissionalExecutante ?? "").Trim()
                        })
                        .Select(gp => new ExecutantesDTO
                        {
                            idProfissionalExecutante = gp.Key.Id != 0 ? gp.Key.Id : null,
                            crmProfissionalExecutante = gp.Key.Crm != 0 ? gp.Key.Crm : null,
                            nomeProfissionalExecutante = string.IsNullOrEmpty(gp.Key.Nome) ? null : gp.Key.Nome,
                        })
                        .ToList();

                    // Requesters are read only from the first row, in the order principal, 2, 3,
                    // so values on other rows are ignored.
                    var solicitantes = new List<SolicitanteDTO>();

                    // Solicitante principal
                    AdicionarSolicitante(first.idProfissionalSolicitante, first.crmSolicitante, first.nomeSolicitantenome, ref solicitantes);

                    // Solicitante 2
                    AdicionarSolicitante(first.idProfissionalSolicitante2, first.crmSolicitante2, first.nomeSolicitantenome2, ref solicitantes);

                    // Solicitante 3
                    AdicionarSolicitante(first.idProfissionalSolicitante3, first.crmSolicitante3, first.nomeSolicitantenome3, ref solicitantes);

                    // Each row adds one exam and there is no deduplication, so repeated rows
                    // produce repeated exams.
                    var exames = g.Select(x => new ExameDTO
                    {
                        codigoTuss = x.codigoTuss,
                        codigoInterno = x.codigoInterno,
                        descricaoProcedimento = x.descricaoExamesAbreviados
                    }).ToList();

                    // Distinct compares the Base64 strings exactly, so identical PDFs are kept
                    // once, in the order they first appear.
                    var pdfsBase64 = g.Select(x => x.conteudoPdfBase64).Where(b => !string.IsNullOrWhiteSpace(b)).Distinct().ToList();

                    // No PDFs gives null. One PDF is passed through without merging. Two or more
                    // are merged in list order.
                    string? pdfUnificado =
                        pdfsBase64.Count == 0 ? null :
                        pdfsBase64.Count == 1 ? pdfsBase64[0] :
                        Base64PdfMerger.MergeBase64ToBase64(pdfsBase64);

                    // A null osmNum or pacReg becomes 0. rsp_num is filled from resp_num.
                    return new OsResultadoDTO
                    {
                        cnesExecutor = first.cnesExecutor,
                        osmSerie = first.osmSerie,
                        osmNum = first.osmNum ?? 0,
                        pac_reg = first.pacReg ?? 0,
                        cpfPaciente = first.cpfPaciente,
                        dataHoraResultado = g.Max(x => x.dataHoraResultado),
                        dataSolicitacao = first.dataSolicitacao,
                        codCategoria = first.codCategoria,
                        descricaoCategoria = first.descricaoCategoria,
                        listasExamesAbreviados = first.ListasExamesAbreviados,
                        conteudoPdfBase64 = pdfUnificado,
                        profissionaisExecutantes = profissionaisExecutantes,
                        profissionaisSolicitantes = solicitantes,
                        exames = exames,
                        tipo_envio = first.tipo_envio,
                        rsp_num = first.resp_num
                    };

                }).OrderBy(x => x.osmSerie).ThenBy(x => x.osmNum).ToList();
        }
        /// <summary>
        /// A requester is added only when its CRM is positive or its name is non-blank, so an id
        /// alone (for example id 7, CRM null, name null) is skipped. Values are stored unchanged,
        /// with no trimming and no zero-to-null step.
        /// </summary>
        private static void AdicionarSolicitante(int? id, int? crm, string? nome, ref List<SolicitanteDTO> lista)
        {
            if ((crm.HasValue && crm.Value > 0) || !string.IsNullOrWhiteSpace(nome))
            {
                lista.Add(new SolicitanteDTO
                {
                    idProfissionalSolicitante = id,
                    crmProfissionalSolicitante = crm,
                    nomeProfissionalSolicitante = nome
                });
            }
        }
    }
}
