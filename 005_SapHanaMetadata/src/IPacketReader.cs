/*
 * Reads protocol values: single bytes, fixed-width numbers, and raw byte runs of a given count.
 */
namespace SapHana.Metadata
{
    internal interface IPacketReader
    {
        int ReadByte();

        int ReadUInt16LE();

        int ReadInt32LE();

        long ReadInt64LE();

        double ReadDoubleLE();

        byte[] ReadByteArray(int count);
    }
}
