/*
 * Numbers rows into buckets: the payload is the current bucket number and the counter counts rows
 * placed in it. Each AddSample advances the number when the bucket is full. The first rowCount %
 * buckets buckets each take one extra row.
 */
namespace SapHana.Metadata
{
  internal class SequenceAccumulator : ArgumentNode
  {
    /// <summary>
    /// -1 means the leftover row count has not been computed since the last reset.
    /// </summary>
    private long remainder = -1L;

    public SequenceAccumulator(long value) : base(value)
    {
    }

    protected override void ResetState()
    {
      this.remainder = -1L;
      this.AddValue(1L);
    }

    public override ArgumentNode CreateInstance()
    {
      return new SequenceAccumulator((long)this.GetValue()) { remainder = this.remainder };
    }

    public void AddSample(long buckets, int rowCount, bool restart)
    {
      if (restart)
        this.Reset();
      // buckets must be nonzero or this division throws; for example, 7 rows in 3 buckets give
      // bucketSize 2 and remainder 1.
      long bucketSize = rowCount / buckets;
      if (this.remainder < 0L)
        this.remainder = rowCount - bucketSize * buckets;
      long current = (long) this.GetValue();
      long counter = this.GetCounter();
      bool advance = counter > bucketSize;
      // Tracing 7 rows in 3 buckets after a restart: the first bucket takes three rows and uses up
      // the remainder, then buckets 2 and 3 take two rows each, giving 1,1,1,2,2,3,3.
      if (counter == bucketSize)
      {
        if (this.remainder > 0L)
        {
          advance = false;
          this.remainder = this.remainder - 1L;
        }
        else
          advance = true;
      }
      if (advance)
      {
        this.AddValue(current + 1L);
        this.ClearCounter();
      }
      this.Increment();
    }
  }
}
