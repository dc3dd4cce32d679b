/*
 * Inserts ResFenretix rows with the next per-patient rsp_num, and later updates their status,
 * message and NWA ids. Each call opens its own DI scope and ResFenretixDb, so entities are tracked
 * only for that call. SetStatus expects the key pair that AddItem produced, and on failure it
 * prints EF mapping diagnostics before rethrowing.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using worker_resultado_envio.Interface;
using worker_resultado_envio.Entity.worker_resultado.Entity;
using worker_resultado_envio.Context;

using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Services
{
    /// <summary>
    /// Creates and updates ResFenretix rows, keyed by patient (rsp_pac) and a per-patient sequence
    /// (rsp_num).
    /// </summary>
    public class ResFenretixService : IResFenretixService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public ResFenretixService(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public int AddItem(ResFenretix NovoResFenretix)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ResFenretixDb>();
                // rsp_num is the patient's highest existing number plus one. Example: rows 1, 2
                // and 3 for patient 10 give 4, and a patient with no rows gets 1. The caller's
                // object is modified in place.
                NovoResFenretix.rsp_num = GetMaxRspNum(NovoResFenretix.rsp_pac, context) + 1;

                if (NovoResFenretix.rsp_dthr == default)
                {
                    NovoResFenretix.rsp_dthr = DateTime.Now;
                }

                context.Set<ResFenretix>().Add(NovoResFenretix);

                // Returns the new rsp_num when at least one row is saved, otherwise 0.
                if (context.SaveChanges() > 0)
                    return NovoResFenretix.rsp_num.Value;

                return 0;

            }
        }

        private int GetMaxRspNum(int? rspPac, ResFenretixDb context)
        {
            return context.Set<ResFenretix>()
                .Where(r => r.rsp_pac == rspPac)
                .Max(r => r.rsp_num) ?? 0;
        }

        public bool SetStatus(int rspPac, int rspNum, string status, string mensagem, int? idNwaEnvio, int? idNwaRetorno)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ResFenretixDb>();
                try
                {
                    // Find takes the key values in key order, rsp_pac then rsp_num, and returns
                    // null when no row matches, which is reported as false.
                    var resFenretix = context.Set<ResFenretix>().Find(rspPac, rspNum);
                    if (resFenretix == null)
                    {
                        return false;
                    }

                    resFenretix.rsp_status = status;
                    resFenretix.rsp_mensagem = mensagem;
                    // The message and both NWA ids are overwritten even when null, clearing
                    // earlier values.
                    resFenretix.rsp_nwa_id_envio = idNwaEnvio;
                    resFenretix.rsp_nwa_id_retorno = idNwaRetorno;


                    // Only status P stamps the send time; other statuses leave rsp_dthr_envio
                    // unchanged.
                    if (status == "P")
                    {
                        resFenretix.rsp_dthr_envio = DateTime.Now;
                    }

                    context.SaveChanges();
                    return true;
                }
                catch (System.InvalidCastException ice)
                {                    
                    Console.WriteLine("[Diag] InvalidCastException detectada no Find. Imprimindo mapeamentos:");
                    EfDbTypeInspector.PrintMappingMismatch<ResFenretixDb, ResFenretix>(context);
                    Console.WriteLine(ice);
                    throw;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Diag] Exceção ao buscar/atualizar ResFenretix:");
                    Console.WriteLine(ex);
                    EfDbTypeInspector.PrintMappingMismatch<ResFenretixDb, ResFenretix>(context);
                    throw;
                }
            }
        }
    }
}
