namespace Worker_Monitor_Geralaudo
{
    /// <summary>
    /// Factory of reprocessing repositories that the Worker takes; no member of it is called.
    /// </summary>
    public interface IReprocessamentoRepositoryFactory
    {
    }
}
