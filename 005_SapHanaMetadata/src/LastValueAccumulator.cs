/*
 * Keeps the most recent row value in its own field, separate from the ScalarValue payload. Reset,
 * called from the constructor, sets that field to a 0.0 scalar and the payload to null.
 */
namespace SapHana.Metadata
{
  internal class LastValueAccumulator : ArgumentNode
  {
    private IValue lastValue;

    public LastValueAccumulator() : base(null)
    {
      this.Reset();
    }

    protected override void ResetState()
    {
      this.lastValue = new ScalarValue(0.0);
      this.AddValue(null);
    }

    public override ArgumentNode CreateInstance()
    {
      LastValueAccumulator copy = new LastValueAccumulator();
      copy.AddValue(base.GetValue());
      copy.lastValue = new ScalarValue(this.lastValue.GetValue());
      return copy;
    }

    /// <summary>
    /// This hides the base GetValue, so code that holds the object as an ArgumentNode still gets
    /// the payload, not lastValue.
    /// </summary>
    public new IValue GetValue()
    {
      return this.lastValue;
    }

    public void SetValue(IValue value)
    {
      this.lastValue = value;
    }
  }
}
