using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using worker_resultado.Context;

namespace worker_resultado.Entity
{
    /// <summary>
    /// Holds the connection settings, which LoadConfigAsync fills from the database.
    /// </summary>
    public class PConnect
    {
        public string? ind_ativo { get; set; }
        public string? url { get; set; }
        public string? key { get; set; }
        public string? path { get; set; }
        public int pconnect_config_id { get; set; }

        /// <summary>
        /// Opens its own scope so the DbContext lives only for this call. Any failure is rethrown
        /// as a plain Exception carrying only the message, so the inner stack trace is lost.
        /// </summary>
        public async Task LoadConfigAsync(IServiceScopeFactory serviceScopeFactory, string pathKey)
        {
            Console.WriteLine("Obtendo dados de comunicação PCONNECT...");

            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<PConnectDb>();

                // The first branch supplies the config columns with an empty path. The second
                // supplies only the endpoint path, with the other columns blank, so each list
                // element carries just half of the settings.
                string query = @"SELECT
	                                        pconnect_config_id,
	                                        PCONNECT_CONFIG_ind_ativo,
	                                        PCONNECT_CONFIG_url,
	                                        PCONNECT_CONFIG_key,
	                                        '' pconnect_endpoint_path
                                      FROM
	                                    PCONNECT_CONFIG
                                     UNION
                                       SELECT
	                                    0 pconnect_config_id,
	                                    '' PCONNECT_CONFIG_ind_ativo,
	                                    '' PCONNECT_CONFIG_url,
	                                    '' PCONNECT_CONFIG_key,
	                                    pconnect_endpoint_path
                                       FROM
	                                    pconnect_endpoint
                                       WHERE  pconnect_endpoint_id = {0}";

                // pathKey goes in as a parameter for {0}, not as concatenated text.
                var result = await context.PConnect
                    .FromSqlRaw(query, pathKey)
                    .ToListAsync();

                if (result != null)
                {
                    // Settings are taken from index 1 and the path from index 0, so this code
                    // depends on both rows being present in that order.
                    ind_ativo = result[1].ind_ativo;
                    url = result[1].url;
                    key = result[1].key;
                    path = result[0].path;
                }

                Console.WriteLine("Configuração carregada com sucesso.");
            }
            catch (Exception ex)
            {
                throw new Exception("Falha ao carregar os dados de comunicação: " + ex.Message);
            }
        }


    }

}
