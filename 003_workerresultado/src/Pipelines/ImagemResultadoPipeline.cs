/*
 * Provides the imaging variant of IResultadoPipeline that the worker drives. The worker calls
 * ObterQuery, reads rows of the type ObterDtoType names, passes them to Agrupar and then builds
 * one ResFenretix per grouped order.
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
    /// Imaging pipeline: chooses the query for the configured database, reads
    /// ResultadoFenretixImagemDTO rows and creates records with profile "I".
    /// </summary>
    public sealed class ImagemResultadoPipeline : IResultadoPipeline
    {
        public string Nome => "Imagem";
        public string Codigo => "IMG";

        public string ObterQuery(string tipoBanco)
        {
            // Null, surrounding spaces and letter case are normalised, so " sqlserver " selects
            // the SQL Server query and a missing setting reaches the "" arm.
            var b = (tipoBanco ?? "").Trim().ToUpperInvariant();
            return b switch
            {
                "SQLSERVER" or "MSSQL" => Constantes.queryBuscaExamesImagemSQL(),
                "ORACLE" => Constantes.queryBuscaExamesImagemOracle(),
                "" => throw new InvalidOperationException("A chave de configuração 'workerresultadolaudo:tipobanco' não foi informada."),
                _ => throw new NotSupportedException($"Banco '{tipoBanco}' não suportado. Use 'SqlServer' ou 'Oracle'.")
            };
        }

        public Type ObterDtoType() => typeof(ResultadoFenretixImagemDTO);
        public List<OsResultadoDTO> Agrupar(IEnumerable<object> dados)
        {
            // Cast throws InvalidCastException for any element that is not
            // ResultadoFenretixImagemDTO, so the rows must come from a query read as
            // ObterDtoType's type.
            var lista = dados.Cast<ResultadoFenretixImagemDTO>().ToList();
            return ImagemAgrupador.Agrupar(lista);
        }
  
        /// <summary>
        /// The status comes from the caller; the worker passes "G" for new orders. The login and
        /// the message are fixed for every record.
        /// </summary>
        public ResFenretix CriarResFenretix(OsResultadoDTO os, string rspStatus)
        {
            return new ResFenretix
            {
                rsp_pac = os.pac_reg,
                rsp_osm_serie = os.osmSerie,
                rsp_osm_num = os.osmNum,
                rsp_mensagem = "Resultado de imagem gerado.",
                rsp_usr_login = "ALNORA",
                rsp_perfil = "I",
                rsp_status = rspStatus
            };
        }
    }
}
