/*
 * Records one integration exchange as two NWA payload rows, one for the request and one for the
 * response, plus one LWL row that links them with the URL, method, order series and number,
 * message and status. Every id comes from GerarProximoId, which increments a CNT row inside a
 * serializable transaction. GerarLogs runs these steps in order and keeps the two NWA ids in
 * instance fields that getIdNwa returns afterwards, so those ids reflect the most recent GerarLogs
 * call on this instance. Each database step opens its own DI scope and DbContext, and failures are
 * logged and reported as 0 or false rather than thrown.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;

using worker_resultado_envio.Interface;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Entity.worker_resultado.Entity;
using worker_resultado_envio.Context;
using worker_resultado_envio.Context.worker_resultado.Entity;
using Microsoft.Data.SqlClient;
using System.Data;
using worker_resultado.Services;

namespace worker_resultado_envio.Services
{
    public class LogNwaLwlService : ILogNwaLwlService
        {

            private readonly ILogger<FenretixConnectService> _logger;
            private readonly IServiceScopeFactory _serviceScopeFactory;

            /// <summary>
            /// Set by GerarLogs, including to 0 when an NWA insert fails; read through getIdNwa.
            /// </summary>
            private int idNwaEnvio;
            private int idNwaRetorno;

            public LogNwaLwlService(ILogger<FenretixConnectService> logger, IServiceScopeFactory serviceScopeFactory)
            {
                _logger = logger;
                _serviceScopeFactory = serviceScopeFactory;
            }

            public int getIdNwa(string tipoId)
            {
                // "E" selects the request id; any other value, including null, returns the
                // response id.
                if (tipoId == "E")
                {
                    return this.idNwaEnvio;
                }
                return this.idNwaRetorno;
            }

            public bool GerarLogs(
        string descricaoEnvio,
        string conteudoEnvio,
        string descricaoRetorno,
        string conteudoRetorno,
        string url,
        string nomeMetodo,
        short? osmSerie,
        int? osmNumero,
        string mensagem,
        string status,
        string idDebug,
        string b2bPadrao)
                {
                    // Both NWA rows are written before the check, so a failed response insert can
                    // leave the request row stored. The && short-circuits, so GerarLwl runs only
                    // when both ids are positive.
                    idNwaEnvio = GerarNwa(descricaoEnvio, conteudoEnvio);
                    idNwaRetorno = GerarNwa(descricaoRetorno, conteudoRetorno);
                    return idNwaEnvio > 0 && idNwaRetorno > 0 &&
                        GerarLwl(url, nomeMetodo, idNwaEnvio, idNwaRetorno, osmSerie, osmNumero, mensagem, status, idDebug, b2bPadrao);
                }



                public int GerarNwa(string descricao, string conteudo)
                {
                    try
                    {
                        using (var scope = _serviceScopeFactory.CreateScope())
                        {
                            var context = scope.ServiceProvider.GetRequiredService<NwaDb>();
                            // The id is drawn from counter NWA, series 0, in a separate scope and
                            // transaction that commits before this insert runs.
                            var proximoId = GerarProximoId("NWA", 0);

                            var nwaNovo = new Entity.Nwa
                            {
                                NwaId = proximoId,
                                NwaDescricao = descricao,
                                NwaXml = conteudo
                            };

                            context.Nwa.Add(nwaNovo);
                            context.SaveChanges();

                            return proximoId;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Erro ao inserir em NWA: " + e.Message);
                        // Returns 0, which GerarLogs treats as failure.
                        return 0;
                    }
                }

            public int GerarProximoId(string cntTipo, int cntSerie)
            {
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<CntDb>();
                    int proximoId = 0;

                    try
                    {
                        // Serializable isolation keeps the read and the update of the counter row
                        // in one transaction, so the returned value and the stored one are
                        // committed together. If the method leaves without calling Commit,
                        // disposing the transaction rolls it back.
                        using var transacao = context.Database.BeginTransaction(IsolationLevel.Serializable);
                        // Reads the current Numero for the type and series; a missing row or a
                        // null Numero gives 0. Example: Numero 41 gives proximoId 42, and the row
                        // is updated to 42.
                        var maiorContador = context.Cnts
                            .Where(c => c.Tipo == cntTipo && c.Serie == cntSerie)
                            .Select(c => c.Numero)
                            .FirstOrDefault() ?? 0;

                        proximoId = maiorContador + 1;

                        // The row is fetched again, this time tracked, by matching Numero against
                        // the value just read. When Numero was null, maiorContador is 0 and no row
                        // matches, so the method logs an error and returns 0.
                        var registro = context.Cnts
                            .FirstOrDefault(c => c.Tipo == cntTipo && c.Serie == cntSerie && c.Numero == maiorContador);

                        if (registro != null)
                        {
                            registro.Numero = proximoId;
                            context.SaveChanges();
                            transacao.Commit();
                            return proximoId;
                        }
                        else
                        {
                            _logger.LogError($"Registro não encontrado para cntTipo: {cntTipo}, cntSerie: {cntSerie}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"Erro em gerarProximoId para cntTipo: {cntTipo}, cntSerie: {cntSerie}. Exceção: {ex.Message}");
                    }

                    // 0 signals failure to callers; on success the method returns from inside the
                    // transaction block.
                    return 0;
                }
            }

            public bool GerarLwl(
        string url,
        string nomeMetodo,
        int nwaIdEnvio,
        int nwaIdRetorno,
        short? osmSerie,
        int? osmNumero,
        string mensagem,
        string status,
        string idDebug,
        string b2bPadrao)
            {
                // The LWL id is drawn before the try block, in its own counter transaction.
                int novoIdLwl = GerarProximoId("LWL", 0);
                DateTime dataHoraAtual = DateTime.Now;
                // Runtime version string, cut to at most 20 characters for LWL_VERSAO.
                string versao = Environment.Version.ToString().Substring(0, Math.Min(Environment.Version.ToString().Length, 20));

                try
                {
                    using (var scope = _serviceScopeFactory.CreateScope())
                    {
                        var context = scope.ServiceProvider.GetRequiredService<LwlDb>();

                        // Fixed values fill the columns this worker does not use: login
                        // 'ALNORA', session -1, empty origin, PDF flag 'N'.
                        var insertLwl = $@"INSERT INTO LWL 
                        (LWL_ID, LWL_DTHR, LWL_USR_LOGIN, LWL_GR_SES_ID, LWL_URL, LWL_METHOD, LWL_NWA_ID_ENVIO, 
                         LWL_NWA_ID_RETORNO, LWL_B2B_PADRAO, LWL_OSM_SERIE, LWL_OSM_NUM, LWL_MSG, LWL_NUM_ORIGEM, 
                         LWL_VERSAO, lwl_smm_num, lwl_ind_pdf, LWL_RCL_COD, LWL_TABELA, LWL_CHAVE, lwl_status, lwl_cod_debug_externo) 
                        VALUES 
                        (@novoIdLwl, @dataHoraAtual, 'ALNORA', -1, @url, @nomeMetodo, @nwaIdEnvio, @nwaIdRetorno, @b2bPadrao,
                         @osmSerie, @osmNumero, @mensagem, '', @versao, NULL, 'N', NULL, NULL, NULL, @status, @idDebug)";


                        
                        // Null arguments (osmSerie, osmNumero, strings) are passed as DBNull.
                        int linhasAfetadas = context.Database.ExecuteSqlRaw(insertLwl,
                            new SqlParameter("@novoIdLwl", novoIdLwl),
                            new SqlParameter("@dataHoraAtual", dataHoraAtual),
                            new SqlParameter("@url", (object)url ?? DBNull.Value),
                            new SqlParameter("@nomeMetodo", (object)nomeMetodo ?? DBNull.Value),
                            new SqlParameter("@nwaIdEnvio", nwaIdEnvio),
                            new SqlParameter("@nwaIdRetorno", nwaIdRetorno),
                            new SqlParameter("@b2bPadrao", (object)b2bPadrao ?? DBNull.Value),
                            new SqlParameter("@osmSerie", (object)osmSerie ?? DBNull.Value),
                            new SqlParameter("@osmNumero", (object)osmNumero ?? DBNull.Value),
                            new SqlParameter("@mensagem", (object)mensagem ?? DBNull.Value),
                            new SqlParameter("@versao", versao),
                            new SqlParameter("@status", (object)status ?? DBNull.Value),
                            new SqlParameter("@idDebug", (object)idDebug ?? DBNull.Value)
                        );

                        // ExecuteSqlRaw returns the affected row count; anything other than a
                        // positive count is logged and reported as false.
                        if (linhasAfetadas > 0)
                        {
                            return true;
                        }
                        else
                        {
                            _logger.LogError("Falha ao inserir registro em LWL");
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with its message only and turned into false.
                    _logger.LogError($"Erro ao inserir registro em LWL: {ex.Message}");
                    return false;
                }
            }
        }
    }
