/*
 * Declares adding a ResFenretix row and setting a status by the rsp_pac and rsp_num pair. The
 * message and Nwa id parameters default to null.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Interface;

public interface IResFenretixService
{
    int AddItem(ResFenretix e);
    bool SetStatus(int rspPac, int rspNum, string status, string? mensagem = null, int? idNwaEnvio = null, int? idNwaRetorno = null);
}
