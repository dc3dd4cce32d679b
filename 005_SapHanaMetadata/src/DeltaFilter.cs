/*
 * Byte delta filter for distances 1 to 256. Encoding replaces each byte with its difference from
 * the byte distance positions earlier, and decoding adds that byte back, modulo 256. history
 * carries the last distance bytes between Filter calls, so consecutive buffers act as one stream
 * until Reset clears it. Every byte given is processed, so Filter returns size.
 */
namespace SapHana.Metadata
{
    internal sealed class DeltaFilter : FilterBase
    {
        /// <summary>
        /// distance is 1 plus the stored property byte, so 0 gives 1 and 255 gives 256, the size of
        /// history.
        /// </summary>
        internal int distance = 1;
        internal byte[] history = new byte[256];

        private void ClearHistory()
        {
            for (int num = 0; num < 256; num++)
            {
                this.history[num] = 0;
            }
        }

        public void Reset()
        {
            ClearHistory();
        }

        public int Filter(byte[] data, int size, bool encoding)
        {
            if (encoding)
            {
                Encode(this.history, this.distance, data, size);
            }
            else
            {
                Decode(this.history, this.distance, data, size);
            }
            return size;
        }

        /// <summary>
        /// Stores distance - 1 in one byte, the inverse of SetCoderProperties.
        /// </summary>
        public byte[] GetCoderProperties()
        {
            return new byte[]
            {
                (byte)(this.distance - 1)
            };
        }

        /// <summary>
        /// Null or empty data keeps the current distance.
        /// </summary>
        public void SetCoderProperties(byte[] data)
        {
            if (data != null)
            {
                if (data.Length != 0)
                {
                    this.distance = 1 + data[0];
                }
            }
        }

        /// <summary>
        /// Works on a local copy of the last distance bytes, where slot num holds the earlier byte
        /// at the same offset in the distance cycle. For example, with distance 2, zero history and
        /// data 5,7,9, the output is 5,7,4 (9-5).
        /// </summary>
        private static void Encode(byte[] state, int distance, byte[] data, int size)
        {
            byte[] array = new byte[256];
            Copy(array, 0, state, 0, distance);
            int num = 0;
            int num2 = 0;
            while (num2 < size)
            {
                num = 0;
                while (num < distance && num2 < size)
                {
                    byte value = data[num2];
                    data[num2] = (byte)(value - array[num]);
                    array[num] = value;
                    num2++;
                    num++;
                }
            }
            // After the loop, num is the slot that would be used next. Rotating the array so that
            // this slot becomes state[0] keeps the history aligned with the first byte of the next
            // call. With size 3 and distance 2, num is 1, so state becomes 7,9.
            if (num == distance)
            {
                num = 0;
            }
            Copy(state, 0, array, num, distance - num);
            Copy(state, distance - num, array, 0, num);
        }

        private static void Copy(byte[] target, int targetOffset, byte[] source, int sourceOffset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                target[targetOffset + i] = source[sourceOffset + i];
            }
        }

        /// <summary>
        /// Uses the same slot scheme as Encode but adds the stored byte, and keeps the decoded
        /// value so the next byte in that slot is rebuilt from it. Decoding 5,7,4 with distance 2
        /// and zero history gives 5,7,9.
        /// </summary>
        private static void Decode(byte[] state, int distance, byte[] data, int size)
        {
            byte[] array = new byte[256];
            int num = 0;
            Copy(array, 0, state, 0, distance);
            for (int num2 = 0; num2 < size; num2 += num)
            {
                for (num = 0; num < distance && num2 + num < size; num++)
                {
                    array[num] = (data[num2 + num] = (byte)((array[num] + data[num2 + num]) % 256));
                }
            }
            if (num == distance)
            {
                num = 0;
            }
            Copy(state, 0, array, num, distance - num);
            Copy(state, distance - num, array, 0, num);
        }
    }
}
