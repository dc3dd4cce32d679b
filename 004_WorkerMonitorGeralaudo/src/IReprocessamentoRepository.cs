namespace Worker_Monitor_Geralaudo
{
    /// <summary>
    /// One method: it marks a PID for reprocessing and returns an int.
    /// </summary>
    public interface IReprocessamentoRepository
    {
        // Marca um PID (processo) para reprocesso
        int MarcarParaReprocessarPorProcessoId(int processId);
    }
}
