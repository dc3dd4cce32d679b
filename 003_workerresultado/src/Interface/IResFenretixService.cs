/*
 * AddItem returns an int for the stored ResFenretix. SetStatus targets a record by rspPac and
 * rspNum, with optional message and ids.
 */
using worker_resultado.Entity;

namespace worker_resultado.Interface
{
    public interface IResFenretixService
    {
        int AddItem(ResFenretix e);
        bool SetStatus(int rspPac, int rspNum, string status, string? mensagem = null, int? idNwaEnvio = null, int? idNwaRetorno = null);
    }
}
