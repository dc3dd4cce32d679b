/*
 * Stores one request/response exchange as two NWA rows, one for the content sent and one for the
 * content returned. A single LWL row then links both to the URL, method name, serie/number, status
 * and debug id. Every id comes from a counter row in CNT (type NWA or LWL, serie 0) incremented
 * inside a serializable transaction. Each database step opens its own DI scope and context, so the
 * CNT, NWA and LWL writes are separate units and are not rolled back together. The last two NWA
 * ids are kept in fields for getIdNwa.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using worker_resultado.Context;
using worker_resultado.Context.worker_resultado.Entity;
using worker_resultado.Entity;
using worker_resultado.Interface;

namespace worker_resultado.Services
{
    public class LogNwaLwlService : ILogNwaLwlService
    {
        private readonly ILogger<FenretixConnectService> _logger;

        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Set on every GerarLogs call, including to 0 when an insert fails, and shared by all
        /// callers of this instance.
        /// </summary>
        private int idNwaEnvio;
        private int idNwaRetorno;

        public LogNwaLwlService(ILogger<FenretixConnectService> logger, IServiceScopeFactory serviceScopeFactory) 
        {
            _logger = logger;

            _serviceScopeFactory = serviceScopeFactory;

        }

        /// <summary>
        /// E returns the send id; any other value, null included, returns the response id.
        /// </summary>
        public int getIdNwa(string tipoId)
        {
            switch (tipoId)
            {
                case "E":
                    return idNwaEnvio;
                default:
                    return idNwaRetorno;

            }
        }
        /// <summary>
        /// Both NWA inserts always run. The LWL row is written only when both ids are positive,
        /// because &amp;&amp; stops at the first false. For example, ids 12 and 0 return false and
        /// write no LWL row, leaving NWA 12 unlinked.
        /// </summary>
        public bool GerarLogs(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno, string url, string nomeMetodo, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao )
        {
            idNwaEnvio = GerarNwa(descricaoEnvio, conteudoEnvio);
            idNwaRetorno = GerarNwa(descricaoRetorno, conteudoRetorno);

            return ((idNwaEnvio > 0) && (idNwaRetorno > 0) && GerarLwl(url, nomeMetodo, idNwaEnvio, idNwaRetorno, osmSerie, osmNumero, mensagem, status, idDebug, b2bPadrao));
        }

        public int GerarNwa(string descricao, string conteudo)
        {


            try
            {
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<NwaDb>();

                    // The id comes from the counter in its own scope and transaction before the
                    // insert, so a failed insert leaves that number used up.
                    int novoIdNwa = GerarProximoId("NWA", 0);

                    Nwa nwa = new Nwa
                    {
                        NwaId = novoIdNwa,
                        NwaDescricao = descricao,
                        NwaXml = conteudo

                    };

                    context.Nwa.Add(nwa);
                    context.SaveChanges();
                    // If the counter returned 0, a row with id 0 is attempted and 0 is returned
                    // whether or not it saves; GerarLogs treats that as failure.
                    return novoIdNwa;
                }   
            }
            catch (Exception e)
            {
                // Errors here go to the console, not to _logger.
                Console.WriteLine("Erro ao inserir em NWA: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Reads the current CNT value for (tipo, serie), writes value + 1 back and returns it. For
        /// example, a stored 41 becomes 42 and 42 is returned. The read and the write run in one
        /// serializable transaction, so two callers running at once do not get the same number.
        /// Returns 0 when no CNT row exists or an exception occurs. It never creates the row.
        /// </summary>
        public int GerarProximoId(string cntTipo, int cntSerie)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<CntDb>();
                int novoContador = 0;
                try
                {
                    // Disposing the transaction without Commit, on the not-found path or after an
                    // exception, rolls it back.
                    using var transacao = context.Database.BeginTransaction(IsolationLevel.Serializable);
                    // Numero is nullable, so a missing row or a null Numero reads as 0. A row
                    // whose Numero is null is then not matched by the lookup below, which compares
                    // Numero with 0, so 0 is returned.
                    int maiorContador = context.Cnts
                    .Where(c => c.Tipo == cntTipo && c.Serie == cntSerie)
                    .Select(c => c.Numero)
                    .FirstOrDefault() ?? 0;

                    novoContador = maiorContador + 1;

                    // Loads the tracked row holding the value just read, so its Numero can be
                    // updated in place and saved.
                    var cnt = context.Cnts.FirstOrDefault(c => c.Tipo == cntTipo && c.Serie == cntSerie && c.Numero == maiorContador);

                    if (cnt != null)
                    {
                        cnt.Numero = novoContador;
                        context.SaveChanges();
                        transacao.Commit();
                        return novoContador;
                    }
                    else
                    {
                        _logger.LogError("Registro não encontrado para cntTipo: {cntTipo}, cntSerie: {cntSerie}", cntTipo, cntSerie);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError($"Erro em gerarProximoId para cntTipo: {cntTipo}, cntSerie: {cntSerie}. Exceção: {e.Message}");
                }
                return 0;
            }
        }

        public bool GerarLwl(string url, string nomeMetodo, int nwaIdEnvio, int nwaIdRetorno, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao)
        {

            // Taken before the try. When the counter gives 0, the insert is still attempted with
            // LWL_ID 0.
            int novoIdLwl = GerarProximoId("LWL", 0);

            // Local server time, not UTC.
            DateTime dataHoraAtual = DateTime.Now;

            // Runtime version text, cut to its first 20 characters when longer.
            string versao = Environment.Version.ToString().Substring(0, Math.Min(Environment.Version.ToString().Length, 20));

            try
            {
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<LwlDb>();

                    // Values travel as parameters, not inside the SQL text. Login, session id,
                    // origin number, PDF flag and the remaining columns are fixed literals. Null
                    // arguments become DBNull.Value because a SqlParameter whose Value is null is
                    // not sent as SQL NULL.
                    var result = context.Database.ExecuteSqlRaw(@"INSERT INTO LWL 
                        (LWL_ID, LWL_DTHR, LWL_USR_LOGIN, LWL_GR_SES_ID, LWL_URL, LWL_METHOD, LWL_NWA_ID_ENVIO, LWL_NWA_ID_RETORNO, LWL_B2B_PADRAO, LWL_OSM_SERIE, LWL_OSM_NUM, LWL_MSG, LWL_NUM_ORIGEM, LWL_VERSAO, lwl_smm_num, lwl_ind_pdf, LWL_RCL_COD, LWL_TABELA, LWL_CHAVE, lwl_status, lwl_cod_debug_externo) 
                        VALUES 
                        (@novoIdLwl, @dataHoraAtual, 'ALNORA', -1, @url, @nomeMetodo, @nwaIdEnvio, @nwaIdRetorno, @b2bPadrao, @osmSerie, @osmNumero, @mensagem, '', @versao, NULL, 'N', NULL, NULL, NULL, @status, @idDebug)",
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
                        new SqlParameter("@idDebug", (object)idDebug ?? DBNull.Value));

                    // One affected row means the insert happened; zero means nothing was stored.
                    if (result > 0)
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
            catch (Exception e)
            {
                _logger.LogError("Erro ao inserir registro em LWL: " + e.Message);
                return false;
            }
        }
    }
}
