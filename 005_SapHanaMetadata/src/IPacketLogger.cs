namespace SapHana.Metadata
{
    /// <summary>Told of the bytes a connection sends and receives, for logging.</summary>
    internal interface IPacketLogger
    {
        void LogSendBegin(byte[] data, int offset, int length);

        void LogDataIn(byte[] data, int offset, int length);
    }
}
