/*
 * Reads integration settings from the database into objects the rest of the worker uses.
 * LoadConfigAsync runs a raw query for one integration code, keeps one value per setting name and
 * copies the known names into an Autenticacao object. f_busca_dupla_ini reads a single value from
 * the ini table by group and code, and falls back to a default. Each call opens its own service
 * scope, so the database context lives only for that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using worker_resultado.Context;
using worker_resultado.Modelo;

namespace worker_resultado.Entity
{
    /// <summary>
    /// Besides holding the two methods, its three properties receive the columns of each row
    /// returned by the raw query in LoadConfigAsync.
    /// </summary>
    public class FenretixConnect
    {
        public string? its_codigo { get; set; }
        public string? config { get; set; }
        public string? valor { get; set; }


        public async Task LoadConfigAsync(IServiceScopeFactory serviceScopeFactory, string pathKey, Autenticacao cfg)
        {
            Console.WriteLine("Obtendo dados de comunicação Fenretix...");

            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<FenretixConnectDb>();

                // FromSqlRaw turns the {0} placeholder into a database parameter filled with
                // pathKey, rather than splicing the value into the text.
                string query = @"SELECT pin_config, 
                                             pin_valor,
                                             its_codigo
                                        FROM ITS
                                       INNER JOIN PIN ON (its.its_codigo = pin.pin_int_cod)
                                       WHERE its.its_ativo = 'S'
                                         AND its.its_codigo = {0}";

                // 1) Executa e pega a lista (faz o SELECT de verdade)
                var rows = await context.FenretixConnect
                    .FromSqlRaw(query, pathKey)
                    .AsNoTracking()
                    .ToListAsync();

                // 2) Em memória: pega o ÚLTIMO valor de cada config
                //    - chave normalizada (trim + upper) p/ manter o comportamento case-insensitive do Oracle
                var map = rows
                    .GroupBy(r => (r.config ?? "").Trim().ToUpperInvariant())
                    .ToDictionary(
                        g => g.Key,
                        g => g.Last().valor,                 // <- último valor por config
                        StringComparer.OrdinalIgnoreCase     // bate nomes de forma case-insensitive
                    );

                // 3) Preenche o objeto cfg
                cfg.client_key = map.GetValueOrDefault("CLIENT_KEY");
                // A setting name missing from the result leaves its field null, because
                // GetValueOrDefault returns null for an absent key.
                cfg.client_secret = map.GetValueOrDefault("CLIENT_SECRET");
                cfg.oid = map.GetValueOrDefault("OID");
                cfg.url = map.GetValueOrDefault("URL_GENERICA");
                // Lookup ignores case and the stored keys are upper-case, so "key" finds a setting
                // stored as KEY or as key.
                cfg.key = map.GetValueOrDefault("key");
                // product_id does not come from the database; it is always set to the same
                // literal.
                cfg.product_id = "smart";
            }
            catch (Exception ex)
            {
                // The new exception carries only the text of the original message, so callers see
                // a single message string.
                throw new Exception("Falha ao carregar os dados de comunicação: " + ex.Message);
            }
        }

        /// <summary>
        /// Synchronous lookup. A value of "  ABC " comes back as "ABC", while no matching row, a
        /// blank value or any exception during the query all return pDefaultValue.
        /// </summary>
        public string f_busca_dupla_ini(
    IServiceScopeFactory serviceScopeFactory,
    string pIng_cod,
    string pIni_cod,
    string pDefaultValue)
        {
            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<IniDb>();

                // Equivalente a:
                // SELECT ini_valor
                // FROM ini
                // WHERE ini_ing_cod = p_ing_cod
                //   AND ini_cod   = p_ini_cod
                var valor = context.Ini
                    .AsNoTracking()
                    .Where(i => i.ini_ing_cod == pIng_cod && i.ini_cod == pIni_cod)
                    .Select(i => i.ini_valor)
                    .FirstOrDefault();   // retorna o primeiro ou default

                // Se veio nulo/vazio, retorna o default
                return string.IsNullOrWhiteSpace(valor) ? pDefaultValue : valor.Trim();
            }
            catch (Exception)
            {
                return pDefaultValue;
            }
        }


    }

}
