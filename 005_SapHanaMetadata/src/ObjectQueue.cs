/*
 * A thin wrapper over Queue<T> with no locking of its own. Dequeue on an empty queue throws, so
 * BufferPool checks Count under its own lock first.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
  internal sealed class ObjectQueue<T>
  {
    private Queue<T> queue;

    public ObjectQueue()
    {
      this.queue = new Queue<T>();
    }

    public int Count()
    {
      return this.queue.Count;
    }

    public void Enqueue(T item)
    {
      this.queue.Enqueue(item);
    }

    public T Dequeue()
    {
      return this.queue.Dequeue();
    }
  }
}
