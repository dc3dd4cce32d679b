/*
 * Holds two helpers for wire data. BigNumber turns a big-endian two's-complement byte array into a
 * sign plus magnitude and prints it in decimal. PacketWriter encodes integers, floats and strings
 * as bytes for an abstract WriteBytes sink. BigNumber keeps small values in its int field alone
 * and larger ones as 32-bit words, with the int as the sign.
 */
using System;

using System.Globalization;
using System.Text;
using System.IO;

namespace SapHana.Metadata
{
  internal class BigNumber
  {
    /// <summary>
    /// When bits is null this holds the whole value; otherwise it holds only the sign, 1 or -1.
    /// </summary>
    private int value;
    /// <summary>
    /// The magnitude as 32-bit words, least significant first; null whenever the value fits in the
    /// value field.
    /// </summary>
    private uint[] bits;

    public BigNumber(byte[] bytes)
    {
      //construct from big-endian array
      if (bytes == null)
      {
        throw new System.ArgumentNullException("bytes");
      }
      // Bytes are reversed to least-significant-first order. The sign comes from the top bit of
      // the original first byte, read before zero bytes are trimmed.
      byte[] reversed = new byte[bytes.Length];
      bytes.CopyTo(reversed, 0);
      Array.Reverse((Array)reversed, 0, reversed.Length);
      int length = reversed.Length;
      bool negative = length > 0 && (reversed[length - 1] & 0x80) == 0x80;
      // Trimming removes only 0x00 bytes, so a negative value keeps its 0xFF sign bytes.
      for (; length > 0 && reversed[length - 1] == 0; length--){};
      if (length == 0)
      {
        this.value = 0;
        this.bits = null;
        return;
      }
      if (length <= 4)
      {
        // Starting from -1 sign-extends negative input: {0xFF, 0x38} shifts to -256 | 0xFF = -1,
        // then -256 | 0x38 = -200.
        if (negative)
        {
          this.value = -1;
        }
        else
        {
          this.value = 0;
        }
        for (int index = length - 1; index >= 0; index--)
        {
          this.value <<= 8;
          this.value |= (int)((uint)(int)reversed[index]);
        }
        this.bits = null;
        // Positive input can still overflow int. For example, {0x00, 0x80, 0, 0, 0} trims to four
        // bytes giving 0x80000000, which is stored as bits [0x80000000] with value 1.
        if (this.value < 0 && !negative)
        {
          this.bits = new uint[1] { (uint)this.value };
          this.value = 1;
        }
      }
      else
      {
        // For example, 6 bytes give one full word and a two-byte partial word, so wordCount is 2.
        int remainder = length % 4;
        int wordCount = length / 4 + (remainder == 0 ? 0 : 1);
        uint[] words = new uint[wordCount];
        int byteIndex = 3;
        int wordIndex = 0;
        // Each full word takes four bytes from high to low. The inner loop moves byteIndex back 4,
        // so adding 8 points at the top byte of the next word.
        while (wordIndex < wordCount - (remainder == 0 ? 0 : 1))
        {
          for (int step = 0; step < 4; step++)
          {
            words[wordIndex] <<= 8;
            words[wordIndex] |= reversed[byteIndex];
            byteIndex--;
          }
          byteIndex += 8;
          wordIndex++;
        }
        if (remainder != 0)
        {
          if (negative)
          {
            // Filling the partial top word with ones first sign-extends it as the remaining bytes
            // are shifted in.
            words[wordCount - 1] = uint.MaxValue;
          }
          byteIndex = length - 1;
          for (; byteIndex >= length - remainder; byteIndex--)
          {
            words[wordIndex] <<= 8;
            words[wordIndex] |= reversed[byteIndex];
          }
        }
        if (negative)
        {
          // The words are negated in place to get the magnitude, and then the zero words at the
          // top are counted off.
          BigNumber.Negate(words);
          int used = words.Length;
          for (; used > 0 && words[used - 1] == 0; used--){};
          // A magnitude that fits in one positive int goes back to the int-only form; otherwise
          // bits is trimmed to the used words or kept as is.
          if (used == 1 && (int)words[0] > 0)
          {
            this.value = -1 * (int)words[0];
            this.bits = null;
          }
          else if (used != words.Length)
          {
            this.value = -1;
            this.bits = new uint[used];
            Array.Copy(words, this.bits, used);
          }
          else
          {
            this.value = -1;
            this.bits = words;
          }
        }
        else
        {
          this.value = 1;
          this.bits = words;
        }
      }
    }

    public override string ToString()
    {
      return FormatDecimal(this);
    }

    internal static int SignificantLength(uint[] words)
    {
      int length = words.Length;
      // Only the top word is checked, so at most one zero word is dropped.
      if ((int)words[length - 1] != 0)
        return length;
      return length - 1;
    }

    private string FormatDecimal(BigNumber number)
    {
      if (number.bits == null)
        return number.value.ToString("D", NumberFormatInfo.CurrentInfo);
      int wordCount = BigNumber.SignificantLength(number.bits);
      int capacity;
      try
      {
        // Each 32-bit word needs just under 10/9 base-10^9 chunks, and 2 more are added as slack,
        // so 1 word allows 3 chunks.
        capacity = checked (wordCount * 10 / 9 + 2);
      }
      catch (OverflowException ex)
      {
        throw new FormatException("Format_TooLarge", ex);
      }
      uint[] chunks = new uint[capacity];
      int chunkCount = 0;
      // Working from the top word down, each chunk is multiplied by 2^32 with the word added as
      // the carry, which keeps every chunk below 10^9.
      for (int wordIndex = wordCount; --wordIndex >= 0;)
      {
        uint carry = number.bits[wordIndex];
        for (int chunkIndex = 0; chunkIndex < chunkCount; ++chunkIndex)
        {
          ulong combined = BigNumber.CombineWords(chunks[chunkIndex], carry);
          chunks[chunkIndex] = (uint) (combined % 1000000000UL);
          carry = (uint) (combined / 1000000000UL);
        }
        // Leftover carry opens up to two new chunks; for bits [0x80000000], 2147483648 becomes
        // chunks 147483648 and 2.
        if (carry > 0U)
        {
          chunks[chunkCount++] = carry % 1000000000U;
          uint high = carry / 1000000000U;
          if (high > 0U)
            chunks[chunkCount++] = high;
        }
      }
      int textLength;
      char[] text;
      try
      {
        textLength = checked (chunkCount * 9);
        checked { if (number.value < 0) ++textLength; }
        text = new char[checked (textLength + 1)];
      }
      catch (OverflowException ex)
      {
        throw new FormatException("Format_TooLarge", ex);
      }
      int position = textLength;
      // Every lower chunk is written as exactly nine digits with leading zeros and the top chunk
      // without them, so the example prints 2147483648.
      for (int chunkIndex = 0; chunkIndex < chunkCount - 1; ++chunkIndex)
      {
        uint chunk = chunks[chunkIndex];
        int digits = 9;
        while (--digits >= 0)
        {
          text[--position] = (char) (48U + chunk % 10U);
          chunk /= 10U;
        }
      }
      for (uint chunk = chunks[chunkCount - 1]; chunk != 0U; chunk /= 10U)
      {
        text[--position] = (char) (48U + chunk % 10U);
      }
      // Only the bits form needs this step, because the int-only form gets its sign from ToString.
      if (number.value < 0)
      {
        var sign = '-';
        text[--position] = sign;
      }
      return new string(text, position, textLength - position);
    }

    public static uint[] Negate(uint[] words)
   {
      int index = 0;
      uint word = 0U;
      for (; index < words.Length; ++index)
      {
        // Two's complement across words: the +1 carry moves up while words come out zero, and once
        // a word is nonzero every higher word is only inverted.
        word = ~words[index] + 1U;
        words[index] = word;
        if ((int) word != 0)
        {
          ++index;
          break;
        }
      }
      if ((int) word != 0)
      {
        for (; index < words.Length; ++index)
          words[index] = ~words[index];
      }
      else
      {
        // If every word came out zero, the carry left the top word and a new word 1 is appended in
        // a fresh array; otherwise the input array itself is changed.
        words = BigNumber.ResizeCopy(words, words.Length + 1);
        words[words.Length - 1] = 1U;
      }
      return words;
    }

    public static uint[] ResizeCopy(uint[] words, int size)
    {
      // Returns the same array when the size already matches; otherwise it copies into a new
      // array, truncating or zero-padding.
      if (words.Length == size)
        return words;
      uint[] resized = new uint[size];
      int count = Math.Min(words.Length, size);
      for (int index = 0; index < count; ++index)
        resized[index] = words[index];
      return resized;
    }

    public static ulong CombineWords(uint high, uint low)
    {
      return (ulong) high << 32 | low;
    }
  }

  internal abstract class PacketWriter : IPacketWriter
  {
    /// <summary>
    /// One 255-byte scratch array is reused by every fixed-width write, so calls on one instance
    /// must not overlap.
    /// </summary>
    private byte[] buffer;

    public abstract void WriteBytes(byte[] data, int offset, int count);

    public abstract int GetLength();

    public abstract byte[] GetBytes();

    public abstract void Clear();

    protected PacketWriter()
    {
      this.buffer = new byte[255];
    }

    public void ac(int value)
    {
      this.buffer[0] = (byte) (value & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 1);
    }

    /// <summary>
    /// The ...BigEndian methods put the most significant byte first, while aQ, WriteInt24, aT and
    /// ap write the same widths least significant byte first: 0x1234 gives 12 34 here and 34 12
    /// from aQ.
    /// </summary>
    public void WriteInt16BigEndian(int value)
    {
      this.buffer[1] = (byte) (value & byte.MaxValue);
      this.buffer[0] = (byte) (value >> 8 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 2);
    }

    public void WriteInt24BigEndian(int value)
    {
      this.buffer[2] = (byte) (value & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[0] = (byte) (value >> 16 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 3);
    }

    public void WriteInt32BigEndian(int value)
    {
      this.buffer[3] = (byte) (value & byte.MaxValue);
      this.buffer[2] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 16 & byte.MaxValue);
      this.buffer[0] = (byte) (value >> 24 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 4);
    }

    public void WriteInt64BigEndian(long value)
    {
      this.buffer[7] = (byte) (value & byte.MaxValue);
      this.buffer[6] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[5] = (byte) (value >> 16 & byte.MaxValue);
      this.buffer[4] = (byte) (value >> 24 & byte.MaxValue);
      this.buffer[3] = (byte) (value >> 32 & byte.MaxValue);
      this.buffer[2] = (byte) (value >> 40 & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 48 & byte.MaxValue);
      this.buffer[0] = (byte) (value >> 56 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 8);
    }

    public void aQ(int value)
    {
      this.buffer[0] = (byte) (value & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 8 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 2);
    }

    public void WriteInt24(int value)
    {
      this.buffer[0] = (byte) (value & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[2] = (byte) (value >> 16 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 3);
    }

    public void aT(int value)
    {
      this.buffer[0] = (byte) (value & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[2] = (byte) (value >> 16 & byte.MaxValue);
      this.buffer[3] = (byte) (value >> 24 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 4);
    }

    public void ap(long value)
    {
      this.buffer[0] = (byte) (value & byte.MaxValue);
      this.buffer[1] = (byte) (value >> 8 & byte.MaxValue);
      this.buffer[2] = (byte) (value >> 16 & byte.MaxValue);
      this.buffer[3] = (byte) (value >> 24 & byte.MaxValue);
      this.buffer[4] = (byte) (value >> 32 & byte.MaxValue);
      this.buffer[5] = (byte) (value >> 40 & byte.MaxValue);
      this.buffer[6] = (byte) (value >> 48 & byte.MaxValue);
      this.buffer[7] = (byte) (value >> 56 & byte.MaxValue);
      this.WriteBytes(this.buffer, 0, 8);
    }

    public void ar(byte[] data)
    {
      this.WriteBytes(data, 0, data.Length);
    }

    /// <summary>
    /// Returns the number of encoded bytes, which can differ from the string length for multi-byte
    /// encodings.
    /// </summary>
    public int T(string value, Encoding encoding)
    {
      byte[] encoded = PacketWriter.EncodeString(value, encoding);
      this.ar(encoded);
      return encoded.Length;
    }

    public void WriteSingleBigEndian(float value)
    {
      // BitConverter gives host byte order, so reversing it yields big-endian on a little-endian
      // host; ag and aU write host order unchanged.
      byte[] raw = PacketWriter.SingleToBytes(value);
      byte[] bytes = PacketWriter.ReverseBytes(raw);
      this.ar(bytes);
    }

    public void ag(float value)
    {
      byte[] raw = PacketWriter.SingleToBytes(value);
      this.ar(raw);
    }

    public void WriteDoubleBigEndian(double value)
    {
      byte[] raw = PacketWriter.DoubleToBytes(value);
      byte[] bytes = PacketWriter.ReverseBytes(raw);
      this.ar(bytes);
    }

    public void aU(double value)
    {
      byte[] raw = PacketWriter.DoubleToBytes(value);
      this.ar(raw);
    }

    public static byte[] SingleToBytes(float value)
    {
      return BitConverter.GetBytes(value);
    }

    public static byte[] DoubleToBytes(double value)
    {
      return BitConverter.GetBytes(value);
    }

    public static byte[] EncodeString(string value, Encoding encoding)
    {
      // A null string gives null instead of an exception, and any encoder failure is rethrown as
      // an IOException that wraps the original.
      if (value == null)
        return null;
      try
      {
        return encoding.GetBytes(value);
      }
      catch (Exception ex)
      {
        throw new IOException(null, ex);
      }
    }

    protected void ThrowWriteError(Exception error)
    {
      // Reuses the given error's message; without an error, the fixed text is the same string as a
      // key in ResourceMessages.
      if (error != null)
        throw new IOException(error.Message);
      throw new IOException("Cannot write bytes to the stream.");
    }

    public static byte[] ReverseBytes(byte[] data)
    {
      // Builds a new reversed array and leaves the input untouched.
      byte[] reversed = new byte[data.Length];
      int index = data.Length - 1;
      for (int source = 0; source < data.Length; ++source)
        reversed[index--] = data[source];
      return reversed;
    }
  }
}
