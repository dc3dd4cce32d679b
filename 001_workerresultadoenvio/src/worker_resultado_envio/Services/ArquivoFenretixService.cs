using Microsoft.Extensions.DependencyInjection;
using worker_resultado_envio.Context;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Interface;

namespace worker_resultado_envio.Services;

/// <summary>
/// Writes and deletes arquivo_fenretix rows. Each call opens its own DI scope, so every call gets a
/// fresh context and the class can be shared as a long-lived service.
/// </summary>
public class ArquivoFenretixService : IArquivoFenretixService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public ArquivoFenretixService(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public bool AddItem(ArquivoFenretix arquivoFenretix)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ArquivoFenretixDb>();
        context.Set<ArquivoFenretix>().Add(arquivoFenretix);
        return context.SaveChanges() > 0;
    }
    /// <summary>
    /// Removes the file rows of the pair: the EF key is the pair, so the 'J' and the 'B' row of
    /// one result go together. Returns false when nothing matches.
    /// </summary>
    public bool DeleteItem(int apRspPac, int apRspNum)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ArquivoFenretixDb>();

        var entidade = context.Set<ArquivoFenretix>()
            .FirstOrDefault(a => a.ap_rsp_pac == apRspPac && a.ap_rsp_num == apRspNum);

        if (entidade == null)
        {
            return false;
        }

        context.Set<ArquivoFenretix>().Remove(entidade);

        return context.SaveChanges() > 0;
    }

}
