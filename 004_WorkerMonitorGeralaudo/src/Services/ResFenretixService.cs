/*
 * Performs the res_fenretix writes for the worker. Each public method creates its own DI scope and
 * resolves a fresh ResFenretixDb, so no context or tracked entity is shared between calls. AddItem
 * assigns the next number within an rsp_pac, SetStatus updates one row by its composite key, and
 * the timeout method issues a single set-based UPDATE.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Worker_Monitor_Geralaudo.Services
{
    public class ResFenretixService : Interface.IResFenretixService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public ResFenretixService(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public int AddItem(Entity.ResFenretix e)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<Context.ResFenretixDb>();
                // The new rsp_num is the highest existing number for the same rsp_pac plus one.
                // With rows numbered 1, 2 and 5 the new row gets 6, and with no rows it gets 1.
                e.rsp_num = GetMaxRspNum(e.rsp_pac, context) + 1;

                if (e.rsp_dthr == null)
                    e.rsp_dthr = DateTime.Now;

                context.ResFenretix.Add(e);
                var rowsAffected = context.SaveChanges();
                // Returns the assigned number, or 0 if SaveChanges reported no rows.
                return rowsAffected > 0 ? e.rsp_num.Value : 0;
            }
        }

        private int GetMaxRspNum(int? rspPac, Context.ResFenretixDb context)
        {
            // Max over nullable ints yields null for an empty set, and that null becomes 0.
            return context.ResFenretix
                .Where(r => r.rsp_pac == rspPac)
                .Max(r => r.rsp_num) ?? 0;
        }

        public bool SetStatus(int rspPac, int rspNum, string status, string mensagem = null, int? idNwaEnvio = null, int? idNwaRetorno = null)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<Context.ResFenretixDb>();
                try
                {
                    // The arguments follow the key order (rsp_pac, rsp_num) declared in
                    // ResFenretixDb.
                    var entity = context.Set<Entity.ResFenretix>().Find(rspPac, rspNum);
                    if (entity == null) return false;
                    entity.rsp_status = status;
                    // The message and both id fields are overwritten even when they are omitted,
                    // so the default arguments clear them to null.
                    entity.rsp_mensagem = mensagem;
                    entity.rsp_nwa_id_envio = idNwaEnvio;
                    entity.rsp_nwa_id_retorno = idNwaRetorno;
                    context.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    // Any failure, including a failed save, is reported only as false.
                    return false;
                }
            }
        }

        public async Task<int> MarcarEmProcessamentoEstouradosParaReprocessoAsync(TimeSpan limiteExecucao, string novoStatus = "E", string mensagemExtra = null, CancellationToken ct = default)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<Context.ResFenretixDb>();
                // A row counts as stuck once rsp_dthr is at or before local now minus the limit.
                // With a 20-minute limit at 10:30, the cutoff is 10:10.
                var corte = DateTime.Now - limiteExecucao;

                // Parametrizado e compatível com Entity Framework Core
                const string sql = @"
                        UPDATE res_fenretix
                           SET rsp_status = @status,
                               rsp_mensagem = @mensagem,
                               rsp_dthr = GETDATE()
                         WHERE rsp_status IN ('M','I')
                           AND rsp_dthr <= @corte
                    ";

                // A null mensagemExtra falls back to a fixed text stamped with the current time.
                // The UPDATE also resets rsp_dthr to the server's GETDATE(), so a changed row
                // leaves the M/I filter unless novoStatus is itself M or I.
                var mensagem = mensagemExtra ?? $"Monitor GeraLaudo: Excedeu tempo de geração de laudo.({DateTime.Now})";
                var affected = await context.Database.ExecuteSqlRawAsync(
                    sql,
                    new SqlParameter("@status", novoStatus),
                    new SqlParameter("@mensagem", mensagem),
                    new SqlParameter("@corte", corte)
                );

                return affected;
            }
        }
    }
}
