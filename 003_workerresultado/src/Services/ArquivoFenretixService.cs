using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using worker_resultado.Context;
using worker_resultado.Entity;
using worker_resultado.Interface;

namespace worker_resultado.Services
{
    /// <summary>
    /// Writes and deletes ArquivoFenretix rows, each call in its own scope and DbContext.
    /// </summary>
    public class ArquivoFenretixService : IArquivoFenretixService
    {
        //SERVICE RESPONSAVEL POR GRAVAR NO BANCO

        private readonly IServiceScopeFactory _serviceScopeFactory;

        public ArquivoFenretixService(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public bool AddItem(ArquivoFenretix e)
        {
            // A scope per call lets this service be held by a singleton while the DbContext stays
            // short-lived.
            using var scope = _serviceScopeFactory.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<ArquivoFenretixDb>();
            dbContext.Set<ArquivoFenretix>().Add(e);
            var result = dbContext.SaveChanges();
            return result > 0;
        }

        public bool DeleteItem(ArquivoFenretix e)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<ArquivoFenretixDb>();
            // A match is by ap_rsp_pac and ap_rsp_num only, the EF key; other fields of e are
            // ignored, and every file row of the pair is removed.
            ArquivoFenretix? itemToDelete = dbContext.Set<ArquivoFenretix>().FirstOrDefault(x =>
            x.ap_rsp_pac == e.ap_rsp_pac
            && x.ap_rsp_num == e.ap_rsp_num);

            // Nothing to delete counts as success, so repeating a delete still returns true.
            if (itemToDelete == null)
                return true;

            dbContext.Set<ArquivoFenretix>().Remove(itemToDelete);
            var result = dbContext.SaveChanges();
            return result > 0;
        }
    }
}
