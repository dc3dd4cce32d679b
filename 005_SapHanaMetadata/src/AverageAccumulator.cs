/*
 * Each update adds the current counter divided by rowCount - 1, or 0 when rowCount is 1 or less,
 * and then counts the row; for example, counter 2 with rowCount 5 adds 0.5.
 */
namespace SapHana.Metadata
{
  internal sealed class AverageAccumulator : ArgumentNode
  {
    public AverageAccumulator(double value) : base(value)
    {
    }

    protected override void ResetState()
    {
    }

    public override ArgumentNode CreateInstance()
    {
      return new AverageAccumulator((double)this.GetValue());
    }

    public void Accumulate(int rowCount, bool restart, bool update)
    {
      if (restart)
        this.Reset();
      if (update)
      {
        double rank = rowCount <= 1 ? 0.0 : this.GetCounter() / (double) (rowCount - 1);
        this.AddValue(rank);
      }
      this.Increment();
    }
  }
}
