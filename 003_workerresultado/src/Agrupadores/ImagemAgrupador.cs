/*
 * Groups flat image-result rows that share an osmSerie and osmNum pair into one OsResultadoDTO per
 * group. Header, executant, requester and exam fields all come from the group's first row. PDF
 * contents from every row in the group are collected and de-duplicated, and when more than one
 * remains they are merged into a single Base64 PDF by Base64PdfMerger. The resulting list is
 * sorted by series, then by number.
 */
using worker_resultado.DTOs;
using static worker_resultado.DTOs.OsResultadosDTO;
using worker_resultado.Services;

namespace worker_resultado.Agrupadores
{
    public static class ImagemAgrupador
    {
        public static List<OsResultadoDTO> Agrupar(List<ResultadoFenretixImagemDTO> rPlans)
        {
            // The anonymous-type key compares both fields by value, so every row with series "A"
            // and number 5 lands in one group, and rows with a null osmNum in the same series also
            // group together.
            return rPlans
            .GroupBy(r => new { r.osmSerie, r.osmNum })
            .Select(g =>
            {
                // Every field except the PDF content is read from this first row only, so
                // differing values in later rows of the same group are dropped.
                var p = g.First();

                var executantes = new List<ExecutantesDTO>
                {
                    new()
                    {
                        crmProfissionalExecutante = p.crmProfissionalExecutante,
                        nomeProfissionalExecutante = p.nomeProfissionalExecutante
                    }
                };

                var solicitantes = new List<SolicitanteDTO>();

                // A requester slot is kept only when it has a CRM or a non-blank name, so a slot
                // with only a CPF, or with nothing, is skipped and the list may end up empty.
                void addSolicitante(int? crm, string? cpf, string? nome)
                {
                    if (crm != null || !string.IsNullOrWhiteSpace(nome))
                        solicitantes.Add(new()
                        {
                            crmProfissionalSolicitante = crm,
                            nomeProfissionalSolicitante = nome
                        });
                }

                // Up to three requesters are added, in slot order 1, 2, 3.
                addSolicitante(p.crmSolicitante, p.cpfSolicitante, p.nomeSolicitante);
                addSolicitante(p.crmSolicitante2, p.cpfSolicitante2, p.nomeSolicitante2);
                addSolicitante(p.crmSolicitante3, p.cpfSolicitante3, p.nomeSolicitante3);

                // Blank entries and exact duplicate strings are removed, so two rows carrying the
                // same Base64 text produce one entry; the remaining entries keep the row order of
                // the group.
                var Base64PdfList = g
                .Select(x => x.conteudoPdfBase64)
                .Where(b => !string.IsNullOrWhiteSpace(b))
                .Distinct()
                .ToList();

                // Example: three rows holding two distinct PDFs give Count 2 and one merged
                // document; one distinct PDF is passed through unchanged; no PDFs give null.
                string? MergedBase64 = Base64PdfList.Count switch
                {
                    > 1 => Base64PdfMerger.MergeBase64ToBase64(Base64PdfList),
                    1 => Base64PdfList[0],
                    _ => null
                };


                return new OsResultadoDTO
                {
                    cnesExecutor = p.cnesExecutor,
                    osmSerie = p.osmSerie,
                    osmNum = p.osmNum.GetValueOrDefault(),
                    pac_reg = p.pacReg.GetValueOrDefault(),
                    statusLaudo = p.statusLaudo,
                    codCategoria = p.codCategoria,
                    descricaoCategoria = p.descricaoCategoria,
                    cpfPaciente = p.cpfPaciente,
                    dataHoraResultado = p.dataHoraResultado,
                    dataSolicitacao = p.dataSolicitacao,
                    linkPDF = null,
                    conteudoPdfBase64 = MergedBase64, //solicitação de imagem, o fenretix sempre envia um pdf
                    profissionaisExecutantes = executantes,
                    profissionaisSolicitantes = solicitantes,
                    exames = new List<ExameDTO>
                    {
                        new()
                        {
                            // Only the first row's exam is listed, even when the group holds
                            // several rows.
                            codigoTuss = p.codigoTuss,
                            codigoInterno = p.codigoInterno,
                            descricaoProcedimento = p.descricaoProcedimento
                        }
                    },
                    tipo_envio = p.tipo_envio,
                    rsp_num = p.rsp_num,
                };
            })
                .OrderBy(x => x.osmSerie)
                .ThenBy(x => x.osmNum)
                .ToList();
        }
    }
}
