/*
 * Writes one "print_laudo" row into LOG_GL for a ParametrosGeraLaudo. The id is computed first as
 * MAX(LOG_GL_ID)+1 in its own scope. A second scope then inserts the row with the parameters as
 * JSON, concluido 0 and a message built from the OS numbers. Each database step gets its own
 * service scope and LogGlDb. The class also formats dates as "yyyy-MM-dd HH:mm:ss" strings.
 */
using System;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using worker_resultado_geralaudo.Context;
using worker_resultado_geralaudo.Entity;
using Microsoft.Data.SqlClient;
using worker_resultado.Interface;

namespace worker_resultado_geralaudo.Services
{
    public class LogGlServices
    {
        private readonly ILogger<LogGlServices> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        public LogGlServices(
            ILogger<LogGlServices> logger,
            IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Returns the new id, or throws. A failed id lookup (0) and any insert error both end in
        /// an exception, and insert errors are logged before being rethrown.
        /// </summary>
        public int InserirRegistro(ParametrosGeraLaudo parametro)
        {
            // The id lookup and the insert are two separate round trips on different scopes.
            int novoId = ObterProximoIdPorMax();
            if (novoId <= 0)
            {
                throw new Exception("Não foi possível obter um novo ID para LOG_GL. OS: " + parametro.Osmnum + ";" + parametro.Osmserie);
            }

            DateTime agora = DateTime.Now;
            string acao = "print_laudo";
            string dadoJson = ConverterParametroGeraLaudoParaString(parametro);
            int concluido = 0;
            // With Osmnum 123, Osmserie 5 and Rspnum 2, the message is "RESFENRETIX OS: 123;5;2".
            string mensagem = $"RESFENRETIX OS: {parametro.Osmnum};{parametro.Osmserie};{parametro.Rspnum}";

            try
            {
                using var localScope = _serviceScopeFactory.CreateScope();
                var db = localScope.ServiceProvider.GetRequiredService<LogGlDb>();

                string sql = @"INSERT INTO LOG_GL (LOG_GL_ID, LOG_GL_DTHR, LOG_GL_ACAO, LOG_GL_DADO, LOG_GL_CONCLUIDO, LOG_GL_MENSAGEM)
                      VALUES (@id, @dthr, @acao, @dado, @concluido, @mensagem)";

                int rows = db.Database.ExecuteSqlRaw(
                    sql,
                    new SqlParameter("@id", novoId),
                    new SqlParameter("@dthr", agora),
                    new SqlParameter("@acao", acao),
                    new SqlParameter("@dado", (object)dadoJson ?? DBNull.Value),
                    new SqlParameter("@concluido", concluido),
                    new SqlParameter("@mensagem", mensagem)
                );

                // This exception is caught by the handler below, logged with the OS numbers and
                // rethrown.
                if (rows <= 0)
                {
                    throw new Exception("Nenhuma linha inserida em LOG_GL.");
                }

                return novoId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro ao inserir registro em LOG_GL. OS: {OsmNum};{OsmSerie};{Rspnum}", parametro.Osmnum, parametro.Osmserie, parametro.Rspnum);
                throw;
            }
        }

        /// <summary>
        /// ISNULL makes an empty table yield 1, and a maximum of 41 yields 42. On any error it logs
        /// and returns 0, which InserirRegistro treats as failure.
        /// </summary>
        private int ObterProximoIdPorMax()
        {
            try
            {
                using var localScope = _serviceScopeFactory.CreateScope();
                var db = localScope.ServiceProvider.GetRequiredService<LogGlDb>();

                // Uses the context's own connection and opens it only when it is not already open.
                using var connection = db.Database.GetDbConnection();
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using var cmd = connection.CreateCommand();

                cmd.CommandText = "SELECT ISNULL(MAX(LOG_GL_ID), 0) + 1 FROM LOG_GL WITH (TABLOCKX)";
                object? result = cmd.ExecuteScalar();

                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro ao calcular MAX(LOG_GL_ID)+1 na LOG_GL.");
                return 0;
            }
        }

        /// <summary>
        /// Converte o objeto ParametrosGeraLaudo em string JSON.
        /// </summary>
        public string ConverterParametroGeraLaudoParaString(ParametrosGeraLaudo parametro)
        {
            // Output is indented and leaves out null properties. This string is stored in
            // LOG_GL_DADO.
            var opcoes = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };

            return JsonSerializer.Serialize(parametro, opcoes);
        }

        public string ConverterParametroGeraLaudoDataInsertParaString(ParametrosGeraLaudo parametro)
        {
            // Uses HH, so times use the 24-hour clock. A time of 14:05:09 keeps 14, not 02.
            return parametro.RclDthr.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string DataHojeString()
        {
            // Local time at the moment of the call, in the same format as RclDthr above.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
