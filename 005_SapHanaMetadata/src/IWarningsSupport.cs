namespace SapHana.Metadata
{
    /// <summary>A result set that keeps the warnings of its reply.</summary>
    internal interface IWarningsSupport
    {
        System.Collections.Generic.List<EvdeFen.Sql.SQLWarning> GetWarnings();
    }
}
