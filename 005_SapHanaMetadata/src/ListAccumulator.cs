/*
 * Collects row values into a list and reduces them to a median. AddValue appends to the list
 * instead of setting the payload. Evaluate hands the list and count to MedianSelector, clears the
 * list and stores the median as the payload.
 */
namespace SapHana.Metadata
{
  internal class ListAccumulator : ArgumentNode
  {
    private ItemList3<IValue> values;

    public ListAccumulator() : base(null)
    {
      this.values = new ItemList3<IValue>();
    }

    public void Evaluate(int count, IExecutionContext context)
    {
      IValue median = new MedianSelector(context).FindMedian(this.values, count);
      this.values.Clear();
      base.AddValue(median.GetValue());
    }

    public override ArgumentNode CreateInstance()
    {
      ListAccumulator copy = new ListAccumulator();
      using (CollectionEnumerator<IValue> enumerator = this.values.i())
      {
        while (enumerator.MoveNext())
        {
          IValue item = enumerator.Current;
          copy.values.Add(item);
        }
      }
      return copy;
    }

    protected override void ResetState()
    {
      this.values.Clear();
      base.AddValue(null);
    }

    /// <summary>
    /// Reflects only the pending list, so it is true right after Evaluate even though a median is
    /// stored.
    /// </summary>
    public override bool IsEmpty()
    {
      return this.values.Sl() == 0;
    }

    public override void AddValue(object value)
    {
      // Anything that is not an IValue fails the cast here.
      this.values.Add((IValue) value);
    }
  }
}
