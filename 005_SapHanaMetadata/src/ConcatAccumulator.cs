/*
 * Builds a delimited string from successive row values. The first Append starts the text with no
 * separator, and each later one adds a separator and then the value, so a, b, c with separator ';'
 * gives "a;b;c". The result lives only in the builder: AddValue does nothing and GetValue reads
 * the builder.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
  internal sealed class ConcatAccumulator : ArgumentNode
  {
    private TextBuilder builder;

    public ConcatAccumulator() : base(null)
    {
    }

    private string FormatValue(IValue value, IExecutionContext context)
    {
      // Null values yield null; non-string values pass through context.Sx(true).dH, and strings
      // are used as they are.
      if (value.IsNull())
        return null;
      if (value.GetDataTypeOrdinal() != ValueBase.DataType.StringType.GetOrdinal())
        return context.Sx(true).dH(value.GetValue());
      return (string) value.GetValue();
    }

    public void Append(IValue value, ItemList3<IValue> separators, IExecutionContext context)
    {
      string text = this.FormatValue(value, context);
      if (this.builder == null)
      {
        this.builder = new TextBuilder();
      }
      else
      {
        string separator = null;
        // Only the first separator value is used. A missing list, an empty list or a null
        // separator value all fall back to ",".
        if (separators != null && separators.Sl() > 0)
        {
          IValue first = separators.Mr(0);
          separator = this.FormatValue(first, context);
          if (separator == null)
            separator = ",";
        }
        this.builder.acM(separator == null ? "," : separator);
      }
      this.builder.acM(text);
    }

    public override ArgumentNode CreateInstance()
    {
      ConcatAccumulator copy = new ConcatAccumulator();
      // The copy gets its own builder holding the same text, so later appends to either one do not
      // affect the other.
      if (this.builder != null)
      {
        copy.builder = new TextBuilder();
        copy.builder.acM(this.builder.ToString());
      }
      return copy;
    }

    /// <summary>
    /// The builder is set back to null, so IsEmpty is true after a reset until the next row is
    /// appended.
    /// </summary>
    protected override void ResetState()
    {
      if (this.builder != null)
        this.builder = null;
    }

    public override bool IsEmpty()
    {
      return this.builder == null;
    }

    public override void AddValue(object value)
    {
    }

    public override object GetValue()
    {
      if (!this.IsEmpty())
        return this.builder.ToString();
      return null;
    }
  }
}
