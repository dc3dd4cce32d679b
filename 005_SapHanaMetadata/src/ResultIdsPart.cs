/*
 * Reads part kind 12 into one 32-bit count per argument; GetResultIds returns that array, which
 * stays empty until Parse runs.
 */
namespace SapHana.Metadata
{
    /// <summary>The rows each statement changed (part kind 12): one 32-bit count per statement.</summary>
    internal sealed class ResultIdsPart : Part
    {
        private int[] counts = new int[0];

        public ResultIdsPart(BinaryReaderBase reader) : base(12, reader)
        {
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            // Capped by buffer bytes over four: 3 arguments with an 8-byte buffer read 2 counts.
            int count = System.Math.Min(argumentCount, buffer.Length / 4);
            counts = new int[count];
            for (int index = 0; index < count; index++)
            {
                counts[index] = body.ReadInt32LE();
            }
        }

        public int[] GetResultIds()
        {
            return counts;
        }
    }
}
