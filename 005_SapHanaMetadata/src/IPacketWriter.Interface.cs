using System.Text;

namespace SapHana.Metadata
{
    /// <summary>
    /// Little-endian writer of protocol values: ac one byte, aQ/aT/ap 16/32/64-bit integers,
    /// ag/aU float/double, ar raw bytes, T an encoded string returning its byte count.
    /// </summary>
    internal interface IPacketWriter
    {
        void ac(int value);

        void aQ(int value);

        void aT(int value);

        void ap(long value);

        void ag(float value);

        void aU(double value);

        void ar(byte[] data);

        int T(string value, Encoding encoding);
    }
}
