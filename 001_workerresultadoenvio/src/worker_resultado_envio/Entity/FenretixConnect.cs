/*
 * Loads the integration's client credentials, URL, key and layout version from the pin table into
 * an Autenticacao object, and reads single values from the Ini table with a default.
 * LoadConfigAsync looks up the sector code stored in cnv_parm under INTEGRACAO_RES for the given
 * asOsmCnv, joins the active uin rows, and maps the pin_config/pin_valor pairs onto cfg. Each
 * method opens its own DI scope, so its DbContext lives only for that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Context;
using worker_resultado_envio.Modelo;

namespace worker_resultado_envio.Entity
{
    public class FenretixConnect
    {
        public string? its_codigo { get; set; }
        public string? config { get; set; }
        public string? valor { get; set; }

        public async Task LoadConfigAsync(
            IServiceScopeFactory serviceScopeFactory,
            string asOsmCnv,
            string asRspPerfil,
            Autenticacao cfg)
        {
            Console.WriteLine("Obtendo dados de comunicação Fenretix...");

            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<FenretixConnectDb>();

                // FromSqlInterpolated sends asOsmCnv as a SQL parameter rather than splicing it
                // into the text.
                var resultados = await context.FenretixConnect
                    .FromSqlInterpolated($@"
                        select pin_config,
                               pin_valor,
                               its_codigo
                        from pin
                        inner join its on (its.its_codigo = pin.pin_int_cod)
                        inner join uin on (uin.UIN_ITS_COD = pin.PIN_INT_COD and uin.uin_gcc_cod = pin.pin_gcc_cod)
                        where uin_cod = (select cnv_p_valor from cnv_parm where cnv_p_cnv_cod = {asOsmCnv} and cnv_p_id = 'INTEGRACAO_RES')  -- código do setor
                        and uin_ativo = 'S'")
                    .AsNoTracking()
                    .ToListAsync();


                // Keys are trimmed and upper-cased, and a null config name becomes the empty key;
                // when a name repeats, the value from the last row in the returned order wins.
                var config = resultados
                    .GroupBy(r => (r.config ?? "").Trim().ToUpperInvariant())
                    .ToDictionary(
                        keySelector: g => g.Key,
                        elementSelector: g => g.Last().valor,
                        comparer: StringComparer.OrdinalIgnoreCase);

                cfg.client_key = config.GetValueOrDefault("CLIENT_KEY");
                cfg.client_secret = config.GetValueOrDefault("CLIENT_SECRET");
                cfg.oid = config.GetValueOrDefault("OID");
                cfg.url = config.GetValueOrDefault("URL_GENERICA");
                // The dictionary compares keys case-insensitively, so the lower-case "key" matches
                // a KEY entry; any missing name leaves its field null.
                cfg.key = config.GetValueOrDefault("key");

                if (asRspPerfil == "L")
                {
                    cfg.tp_versao = int.TryParse(config.GetValueOrDefault("RESULTADO_LABORATORIO"), out var v) ? v : 0;
                }
                else if (asRspPerfil == "I")
                {
                    cfg.tp_versao = int.TryParse(config.GetValueOrDefault("LAUDO_IMAGEM"), out var v) ? v : 0;
                }

                cfg.product_id = "smart";
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps only the message, not the original stack or inner
                // exception.
                throw new Exception($"Falha ao carregar os dados de comunicação: {ex.Message}");
            }
        }


        public string f_busca_dupla_ini(
            IServiceScopeFactory serviceScopeFactory,
            string? pIng_cod,
            string? pIni_cod,
            string? pDefaultValue)
        {
            try
            {
                using var scope = serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<IniDb>();

                var val = context.Ini
                    .AsNoTracking()
                    .Where(i => i.ini_ing_cod == pIng_cod && i.ini_cod == pIni_cod)
                    .Select(i => i.ini_valor)
                    .FirstOrDefault();

                // A missing row or a blank value returns pDefaultValue; otherwise the trimmed
                // value is returned. Any query failure also returns the default, through the catch
                // below.
                return string.IsNullOrWhiteSpace(val) ? pDefaultValue : val.Trim();
            }
            catch (Exception)
            {
                return pDefaultValue;
            }
        }
    }
}
