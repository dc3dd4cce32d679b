/*
 * Each pipeline, identified by Nome and Codigo, supplies a query for each database type, the DTO
 * type its rows map to, grouping into OsResultadoDTO and construction of ResFenretix.
 */
using System;
using System.Collections.Generic;
using static worker_resultado.DTOs.OsResultadosDTO;
using worker_resultado.Entity;

namespace worker_resultado.Interface
{
    public interface IResultadoPipeline
    {
        string Nome { get; }
        string Codigo { get; }

        string ObterQuery(string tipoBanco);

        Type ObterDtoType();
        List<OsResultadoDTO> Agrupar(IEnumerable<object> dados);
        ResFenretix CriarResFenretix(OsResultadoDTO os, string rspStatus);
    }
}
