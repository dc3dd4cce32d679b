/*
 * Base for window aggregate state objects: a ScalarValue payload plus a running row counter. Clone
 * copies subclass state through CreateInstance and then copies the counter. Reset zeroes the
 * counter before calling the subclass's ResetState.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
  internal abstract class ArgumentNode : SapHana.Metadata.ScalarValue
  {
    private long counter;
    protected abstract void ResetState();
    public abstract ArgumentNode CreateInstance();

    protected ArgumentNode(object value) : base(value, -99, false)
    {
    }

    public ArgumentNode Clone()
    {
      ArgumentNode copy = this.CreateInstance();
      copy.counter = this.counter;
      return copy;
    }

    public void Reset()
    {
      this.counter = 0L;
      this.ResetState();
    }

    public void Increment()
    {
      this.counter = this.counter + 1L;
    }

    public long GetCounter()
    {
      return this.counter;
    }

    protected void ClearCounter()
    {
      this.counter = 0L;
    }
  }
}
