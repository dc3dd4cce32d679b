/*
 * Wraps a fixed-size byte array together with the count of bytes written so far and the pool that
 * made it. Write appends at the current count, and Release rewinds the count and hands the buffer
 * back to its pool.
 */
using System;

using SapHana.Metadata;

namespace SapHana.Metadata
{
  internal class ChunkBuffer
  {
    private byte[] data;
    private int written;
    private BufferPool pool;

    public ChunkBuffer(int capacity, BufferPool pool)
    {
      this.data = new byte[capacity];
      this.written = 0;
      this.pool = pool;
    }

    public byte[] GetBuffer()
    {
      return this.data;
    }

    public int GetWrittenCount()
    {
      return this.written;
    }

    public int GetCapacity()
    {
      return this.data.Length;
    }

    public void Release()
    {
      // The count is reset before the pool sees the buffer, so a reused buffer starts empty; the
      // old bytes are left in place.
      this.written = 0;
      if (this.pool == null)
        return;
      this.pool.Return(this);
    }

    public void Write(byte[] source, int offset, int count)
    {
      // The whole write is refused before anything is copied; for example, with capacity 8 and 6
      // bytes written, a count of 3 throws.
      if (this.GetWrittenCount() + count > this.GetCapacity())
        throw new Exception("Buffer size is not enough.");
      BufferUtils.H(source, offset, this.data, this.written, count);
      this.written = this.written + count;
    }
  }
}
