namespace Worker_Monitor_Geralaudo
{
    /// <summary>
    /// Bound through IOptionsMonitor, so CurrentValue is re-read on every cycle.
    /// </summary>
    public class MonitorOptions
    {
        // Nomes dos processos (sem .exe). Ex.: ["geralaudo", "geralaudoConcatenar"]
        public string[] ProcessNames { get; set; } = new[] { "geralaudo", "geralaudoConcatenar" };

    }

    /// <summary>
    /// Holds a connection string.
    /// </summary>
    public class DbConfig
    {
        public string? ConnectionString { get; set; }
    }
}
