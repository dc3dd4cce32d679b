namespace SapHana.Metadata
{
    /// <summary>A reply source that is told when its reply has been read to the end.</summary>
    internal interface IReplyBuffer
    {
        void CloseChunk();
    }
}
