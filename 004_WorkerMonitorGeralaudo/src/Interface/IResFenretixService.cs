using System;
using System.Threading;
using System.Threading.Tasks;

namespace Worker_Monitor_Geralaudo.Interface
{
    /// <summary>
    /// Database operations on res_fenretix. Each call opens its own DI scope and DbContext.
    /// </summary>
    public interface IResFenretixService
    {
        int AddItem(Entity.ResFenretix e);

        // Atualiza o status e demais campos relevantes usando a chave composta (pac, num)
        bool SetStatus(int rspPac, int rspNum, string status, string mensagem = null, int? idNwaEnvio = null, int? idNwaRetorno = null);

        /// <summary>
        /// Marca registros em processamento que ultrapassaram o tempo limite com o novo status informado.
        /// </summary>
        Task<int> MarcarEmProcessamentoEstouradosParaReprocessoAsync(TimeSpan limiteExecucao, string novoStatus = "P", string mensagemExtra = null, CancellationToken ct = default);
    }
}
