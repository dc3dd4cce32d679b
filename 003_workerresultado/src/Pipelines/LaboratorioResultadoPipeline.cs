/*
 * Provides the laboratory variant of IResultadoPipeline. Its query, row type, grouper, message and
 * profile differ from the imaging pipeline, while the worker drives both in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using worker_resultado.Agrupadores;
using worker_resultado.DTOs;
using static worker_resultado.DTOs.OsResultadosDTO;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Modelo;

namespace worker_resultado.Pipelines
{
    /// <summary>
    /// Laboratory pipeline: same flow as the imaging pipeline, but with ResultadoFenretixDTO rows
    /// and profile "L".
    /// </summary>
    public sealed class LaboratorioResultadoPipeline : IResultadoPipeline
    {
        public string Nome => "Laboratório";
        public string Codigo => "LAB";

        public string ObterQuery(string tipoBanco)
        {
            // A blank or null database setting throws InvalidOperationException. An unknown value
            // throws NotSupportedException. The worker logs either one and skips this pipeline for
            // the run.
            var b = (tipoBanco ?? "").Trim().ToUpperInvariant();
            return b switch
            {
                "SQLSERVER" or "MSSQL" => Constantes.queryBuscaExamesLaudoSQL(),
                "ORACLE" => Constantes.queryBuscaExameslaudoOracle(),
                "" => throw new InvalidOperationException("A chave de configuração 'workerresultadolaudo:tipobanco' não foi informada."),
                _ => throw new NotSupportedException($"Banco '{tipoBanco}' não suportado. Use 'SqlServer' ou 'Oracle'.")
            };
        }

        public Type ObterDtoType() => typeof(ResultadoFenretixDTO);

        public List<OsResultadoDTO> Agrupar(IEnumerable<object> dados)
        {
            // Every element must be a ResultadoFenretixDTO, otherwise Cast throws while ToList
            // runs.
            var lista = dados.Cast<ResultadoFenretixDTO>().ToList();
            return LaboratorioAgrupador.Agrupar(lista);
        }

        /// <summary>
        /// The worker creates this only for orders whose tipo_envio is "NOVO", then stores it to
        /// obtain a response number.
        /// </summary>
        public ResFenretix CriarResFenretix(OsResultadoDTO os, string rspStatus)
        {
            return new ResFenretix
            {
                rsp_pac = os.pac_reg,
                rsp_osm_serie = os.osmSerie,
                rsp_osm_num = os.osmNum,
                rsp_mensagem = "Resultado de laboratório gerado.",
                rsp_usr_login = "ALNORA",
                rsp_perfil = "L",
                rsp_status = rspStatus
            };
        }
    }
}
