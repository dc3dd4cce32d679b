/*
 * Reuses byte buffers in three fixed size classes plus a list of larger ones, all guarded by one
 * lock object. Rent picks the first class whose size covers the request and either reuses a queued
 * buffer or makes a new one. Return routes a buffer back by its exact capacity.
 * ChunkBuffer.Release calls Return, so each buffer comes back to the pool that made it.
 */
using System;


using SapHana.Metadata;

namespace SapHana.Metadata
{
  internal class BufferPool
  {
    /// <summary>
    /// Rent checks these sizes from small to large and takes the first one that fits; with 1024,
    /// 8192 and 65536, a request for 3000 gets an 8192-byte buffer.
    /// </summary>
    private readonly int smallSize;
    private readonly int mediumSize;
    private readonly int largeSize;
    /// <summary>
    /// Grows when a new buffer is allocated and shrinks by the buffer's capacity on every return;
    /// reusing a queued buffer leaves it unchanged.
    /// </summary>
    private long allocatedBytes;
    private readonly object syncRoot;
    private ObjectQueue<ChunkBuffer> smallBuffers;
    private ObjectQueue<ChunkBuffer> mediumBuffers;
    private ObjectQueue<ChunkBuffer> largeBuffers;
    /// <summary>
    /// Holds returned buffers larger than mediumSize that match no size class; RentOversized
    /// searches it first-fit.
    /// </summary>
    private ItemList3<ChunkBuffer> oversizedBuffers;

    public BufferPool(int smallSize, int mediumSize, int largeSize)
    {
      this.syncRoot = new object();
      this.smallBuffers = new ObjectQueue<ChunkBuffer>();
      this.mediumBuffers = new ObjectQueue<ChunkBuffer>();
      this.largeBuffers = new ObjectQueue<ChunkBuffer>();
      this.oversizedBuffers = new ItemList3<ChunkBuffer>();
      this.smallSize = smallSize;
      this.mediumSize = mediumSize;
      this.largeSize = largeSize;
    }

    public ChunkBuffer Rent(int size)
    {
      if (size <= this.smallSize)
        return this.RentSmall();
      if (size <= this.mediumSize)
        return this.RentMedium();
      if (size <= this.largeSize)
        return this.RentLarge();
      return this.RentOversized(size);
    }

    public void Return(ChunkBuffer buffer)
    {
      if (buffer == null)
        return;
      // Matching is by exact capacity, so a buffer whose capacity equals none of the sizes and is
      // at most mediumSize is not kept.
      if (buffer.GetCapacity() == this.smallSize)
      {
        this.ReturnSmall(buffer);
      }
      else
      {
        if (buffer.GetCapacity() == this.mediumSize)
        {
          this.ReturnMedium(buffer);
        }
        else
        {
          if (buffer.GetCapacity() == this.largeSize)
          {
            this.ReturnLarge(buffer);
            return;
          }
          if (buffer.GetCapacity() <= this.mediumSize)
            return;
          this.ReturnOversized(buffer);
        }
      }
    }

    private ChunkBuffer RentSmall()
    {
      lock (this.syncRoot)
      {
        if (this.smallBuffers.Count() > 0)
          return this.smallBuffers.Dequeue();
        this.allocatedBytes += smallSize;
        return new ChunkBuffer(this.smallSize, this);
      }
    }

    private void ReturnSmall(ChunkBuffer buffer)
    {
      lock (this.syncRoot)
      {
        this.allocatedBytes -= smallSize;
        this.smallBuffers.Enqueue(buffer);
      }
    }

    private ChunkBuffer RentMedium()
    {
      lock (this.syncRoot)
      {
        if (this.mediumBuffers.Count() > 0)
          return this.mediumBuffers.Dequeue();
        this.allocatedBytes += mediumSize;
        return new ChunkBuffer(this.mediumSize, this);
      }
    }

    private void ReturnMedium(ChunkBuffer buffer)
    {
      lock (this.syncRoot)
      {
        this.allocatedBytes -= mediumSize;
        this.mediumBuffers.Enqueue(buffer);
      }
    }

    private ChunkBuffer RentLarge()
    {
      lock (this.syncRoot)
      {
        if (this.largeBuffers.Count() > 0)
          return this.largeBuffers.Dequeue();
        this.allocatedBytes += largeSize;
        return new ChunkBuffer(this.largeSize, this);
      }
    }

    private void ReturnLarge(ChunkBuffer buffer)
    {
      lock (this.syncRoot)
      {
        this.allocatedBytes -= largeSize;
        this.largeBuffers.Enqueue(buffer);
      }
    }

    private ChunkBuffer RentOversized(int size)
    {
      lock (this.syncRoot)
      {
        // The first pooled buffer at least as large as the request is removed and handed out, even
        // if it is much bigger.
        for (int index = 0; index < this.oversizedBuffers.Sl(); ++index)
        {
          ChunkBuffer candidate = this.oversizedBuffers.Mr(index);
          if (size <= candidate.GetCapacity())
          {
            this.oversizedBuffers.RemoveAt(index);
            return candidate;
          }
        }
        // When no pooled buffer fits, the new size is rounded up, so a request for 70000 gets
        // 131072 bytes.
        int capacity = this.RoundUpToPowerOfTwo(size);
        this.allocatedBytes += capacity;
        return new ChunkBuffer(capacity, this);
      }
    }

    private void ReturnOversized(ChunkBuffer buffer)
    {
      lock (this.syncRoot)
      {
        this.allocatedBytes -= buffer.GetCapacity();
        this.oversizedBuffers.Add(buffer);
      }
    }

    private int RoundUpToPowerOfTwo(int size)
    {
      // Decrementing first keeps exact powers unchanged. The shifts copy the highest set bit into
      // every lower bit, so 3000 becomes 2999, then 4095, then 4096, while 4096 stays 4096.
      --size;
      size |= size >> 1;
      size |= size >> 2;
      size |= size >> 4;
      size |= size >> 8;
      size |= size >> 16;
      ++size;
      return size;
    }
  }
}
