/*
 * Records HTTP exchanges in the database. Each request and response body becomes an NWA row, and
 * an LWL row links the two with the URL, method, OS numbers, status and debug id. Ids for both
 * tables come from a counter row in CNT, incremented inside a serializable transaction. The two
 * NWA ids from the latest GerarLogs stay in fields so callers can read them afterwards with
 * getIdNwa. Every database step opens its own service scope. Failures are logged and reported as 0
 * or false rather than thrown.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.EntityFrameworkCore;
using worker_resultado_geralaudo.Context;
using worker_resultado_geralaudo.Context.worker_resultado.Entity;
using worker_resultado_geralaudo.Entity;
using worker_resultado_geralaudo.Entity.worker_resultado.Entity;
using worker_resultado_geralaudo.Interface;

namespace worker_resultado_geralaudo.Services
{
    public class LogNwaLwlService : ILogNwaLwlService
    {
        /// <summary>
        /// Log entries from this class appear under the FenretixConnectService category.
        /// </summary>
        private readonly ILogger<FenretixConnectService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Overwritten by every GerarLogs call. Both are 0 before the first call and after a failed
        /// NWA insert.
        /// </summary>
        private int idNwaEnvio = 0;
        private int idNwaRetorno = 0;

        public LogNwaLwlService(ILogger<FenretixConnectService> logger, IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        public int getIdNwa(string tipoId)
        {
            // Only "E" selects the request id. Any other value, including null, returns the
            // response id.
            if (tipoId == "E") return idNwaEnvio;
            else return idNwaRetorno;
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
            string b2bPadrao
        )
        {
            // The request NWA is written before the response NWA. Short-circuiting means the LWL
            // row is written only when both ids are above 0. A failure can still leave one NWA row
            // stored with no LWL row pointing to it.
            idNwaEnvio = GerarNwa(descricaoEnvio, conteudoEnvio);
            idNwaRetorno = GerarNwa(descricaoRetorno, conteudoRetorno);

            return idNwaEnvio > 0 && idNwaRetorno > 0 && GerarLwl(url, nomeMetodo, idNwaEnvio, idNwaRetorno,  osmSerie,  osmNumero, mensagem, status, idDebug, b2bPadrao);
        }

        /// <summary>
        /// The counter is incremented and committed in a separate scope before this insert. If the
        /// insert fails, that number stays used. Errors here go to the console, not the logger, and
        /// return 0.
        /// </summary>
        public int GerarNwa(string descricao, string conteudo)
        {
            try
            {
                using var localScope = _serviceScopeFactory.CreateScope();
                var db = localScope.ServiceProvider.GetRequiredService<NwaDb>();

                int novoId = GerarProximoId("NWA", 0);

                var nwa = new Nwa
                {
                    NwaId = novoId,
                    NwaDescricao = descricao,
                    NwaXml = conteudo
                };

                db.Nwa.Add(nwa);
                db.SaveChanges();

                return novoId;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao inserir em NWA: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Reads the CNT row for the type and series, stores Numero+1, and returns it. For example,
        /// Numero 57 is updated to 58 and 58 is returned. It returns 0 when no row exists or on any
        /// error.
        /// </summary>
        public int GerarProximoId(string cntTipo, int cntSerie)
        {
            using var localScope = _serviceScopeFactory.CreateScope();
            var db = localScope.ServiceProvider.GetRequiredService<CntDb>();

            int proximoId = 0;
            try
            {
                using var transacao = db.Database.BeginTransaction(IsolationLevel.Serializable);
                // The nullable cast makes a missing row give 0 instead of throwing.
                int maiorContador = (int)(db.Cnts
                    .Where(c => c.Tipo == cntTipo && c.Serie == cntSerie)
                    .Select(c => (int?)c.Numero)
                    .FirstOrDefault() ?? 0);

                proximoId = maiorContador + 1;

                // The row is looked up again with the current number before the increment; the
                // serializable transaction keeps two callers from both returning the same value.
                var novoRegistro = db.Cnts
                    .FirstOrDefault(c => c.Tipo == cntTipo && c.Serie == cntSerie && c.Numero == maiorContador);

                if (novoRegistro != null)
                {
                    novoRegistro.Numero = (int)proximoId;
                    db.SaveChanges();
                    // Without this commit, disposing the transaction rolls it back. That is what
                    // happens on the not-found and error paths.
                    transacao.Commit();
                    return proximoId;                    
                }
                else
                {
                    _logger.LogError("Registro não encontrado para cntTipo: {cntTipo}, cntSerie: {cntSerie}", cntTipo, cntSerie);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Erro em gerarProximoId para cntTipo: {cntTipo}, cntSerie: {cntSerie}. Exceção: {Message}", cntTipo, cntSerie, ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Takes its id from the "LWL" counter before the insert. It returns true only when a row
        /// was inserted, and logs other outcomes before returning false.
        /// </summary>
        public bool GerarLwl(string url, string nomeMetodo, int nwaIdEnvio,  int nwaIdRetorno, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao)
        {
            int novoId = GerarProximoId("LWL", 0);
            DateTime dataHoraAtual = DateTime.Now;
            // The runtime version string is cut to at most 20 characters.
            string versao = Environment.Version.ToString().Substring(0, Math.Min(Environment.Version.ToString().Length, 20));

            try
            {
                using var localScope = _serviceScopeFactory.CreateScope();
                var db = localScope.ServiceProvider.GetRequiredService<LwlDb>();

                // Login, session id, origin number, PDF flag and the NULL columns are written as
                // fixed values. Only the parameters vary per call, and null arguments become
                // DBNull.
                int rowsAffected = db.Database.ExecuteSqlRaw(
                    @"INSERT INTO LWL 
                        (LWL_ID, LWL_DTHR, LWL_USR_LOGIN, LWL_GR_SES_ID, LWL_URL, LWL_METHOD, LWL_NWA_ID_ENVIO, LWL_NWA_ID_RETORNO, LWL_B2B_PADRAO, LWL_OSM_SERIE, LWL_OSM_NUM, LWL_MSG, LWL_NUM_ORIGEM, LWL_VERSAO, lwl_smm_num, lwl_ind_pdf, LWL_RCL_COD, LWL_TABELA, LWL_CHAVE, lwl_status, lwl_cod_debug_externo) 
                        VALUES 
                        (@novoIdLwl, @dataHoraAtual, 'ALNORA', -1, @url, @nomeMetodo, @nwaIdEnvio, @nwaIdRetorno, @b2bPadrao, @osmSerie, @osmNumero, @mensagem, '', @versao, NULL, 'N', NULL, NULL, NULL, @status, @idDebug)",
                    new SqlParameter("@novoIdLwl", novoId),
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

                if (rowsAffected > 0)
                {
                    return true;
                }
                else
                {
                    _logger.LogError("Falha ao inserir registro em LWL");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Erro ao inserir registro em LWL: " + ex.Message);
            }

            return false;
        }

    }
}
