using worker_resultado_envio.Entity;

namespace worker_resultado_envio.Interface;

public interface IArquivoFenretixService
{
    /// <summary>
    /// Adiciona novo registro ao arquivo_fenretix
    /// </summary>
    bool AddItem(ArquivoFenretix e);
    /// <summary>
    /// Deleta registro em arquivo_fenretix
    /// </summary>
    bool DeleteItem(int apRspPac, int apRspNum);
}
