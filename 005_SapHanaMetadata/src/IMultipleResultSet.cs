namespace SapHana.Metadata
{
    /// <summary>A result set whose reply can hold further result sets; NextResult moves to the next one.</summary>
    internal interface IMultipleResultSet
    {
        bool NextResult();
    }
}
