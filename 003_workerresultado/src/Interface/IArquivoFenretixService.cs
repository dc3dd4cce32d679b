using worker_resultado.Entity;

namespace worker_resultado.Interface
{
    /// <summary>
    /// Persistence of ArquivoFenretix records; the bool reports success.
    /// </summary>
    public interface IArquivoFenretixService
    {
        bool AddItem(ArquivoFenretix e);
        bool DeleteItem(ArquivoFenretix e);
    }
}
