namespace SapHana.Metadata
{
    /// <summary>A connection that can tell whether it is open.</summary>
    internal interface IConnectionState
    {
        bool IsConnected();
    }
}
