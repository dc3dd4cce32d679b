/*
 * Scalar value with a display label whose Assign does nothing, so shared constants such as Null
 * and One are not changed through Assign; AssignValue still writes through the base.
 */
namespace SapHana.Metadata
{
	internal class ConstantValue : ScalarValue
	{
		private string label;
		public ConstantValue(object value, string label) : this(value, label, -99, false)
		{
		}
		public ConstantValue(object value, string label, int dataType, bool isFixed) : base(value, dataType, isFixed)
		{
			this.label = label;
		}
		/// <summary>
		/// The copy keeps the value, label and type code but is never fixed.
		/// </summary>
		public virtual IValue Copy()
		{
			return new ConstantValue(this.GetValue(), this.label, this.GetTypeCode(), false);
		}
		public override void Assign(object value)
		{
		}
		public override void AssignValue(object value)
		{
			base.Assign(value);
		}
		/// <summary>
		/// A value without a label prints as Null's label, "&lt;null&gt;".
		/// </summary>
		public override string ToString()
		{
			if (this.label != null)
			{
				return this.label;
			}
			return Null.ToString();
		}
		public static ConstantValue One = new ConstantValue(1, "1");
		public static ConstantValue Null = new ConstantValue(null, "<null>");
		public static ConstantValue Zero = new ConstantValue(0, "0", 11, false);
		public static ConstantValue ZeroAlternate = new ConstantValue(0, "0", 12, false);
	}
}
