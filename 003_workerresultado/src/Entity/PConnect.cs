/*
 * Loads the PCONNECT connection settings and one endpoint path into the instance's own properties.
 * LoadConfigAsync runs a single union query in a fresh service scope. The config table supplies
 * the active flag, URL and key with a blank path, and the endpoint table supplies only the path
 * for the requested id, with blank settings.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using worker_resultado.Context;

namespace worker_resultado.Entity
{
    /// <summary>
    /// Its properties serve both as the shape of the rows returned by the raw query and as the
    /// loaded result after LoadConfigAsync.
    /// </summary>
    public class PConnect
    {
        public string? ind_ativo { get; set; }
        public string? url { get; set; }
        public string? key { get; set; }
        public string? path { get; set; }
        public int pconnect_config_id { get; set; }

        public async Task LoadConfigAsync(IServiceScopeFactory serviceScopeFactory, string pathKey)
        {
            Console.WriteLine("Obtendo dados de comunicação PCONNECT...");

            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<PConnectDb>();

                // UNION, unlike UNION ALL, drops identical rows. The {0} placeholder becomes a
                // parameter holding pathKey.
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

                var result = await context.PConnect
                    .FromSqlRaw(query, pathKey)
                    .ToListAsync();

                if (result != null)
                {
                    // The path comes from the row that carries it, and the settings from the other
                    // row, so the order of the union rows does not matter and a missing row is allowed.
                    var endpoint = result.FirstOrDefault(r => !string.IsNullOrEmpty(r.path));
                    // With several config rows, the first one returned supplies the settings. If
                    // the endpoint path is empty, endpoint is null and the first row of any kind
                    // is used.
                    var config = result.FirstOrDefault(r => r != endpoint);
                    ind_ativo = config?.ind_ativo;
                    url = config?.url;
                    key = config?.key;
                    path = endpoint?.path;
                }

                Console.WriteLine("Configuração carregada com sucesso.");
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a plain Exception that carries only the original
                // message text.
                throw new Exception("Falha ao carregar os dados de comunicação: " + ex.Message);
            }
        }


    }

}
