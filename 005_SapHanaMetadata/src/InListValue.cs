namespace SapHana.Metadata
{
	/// <summary>The value of a list operand, as the right side of IN (a, b, c).</summary>
	internal class InListValue : ScalarValue
	{
		private readonly ItemList3<IValue> values;

		public InListValue(ItemList3<IValue> values) : base(values)
		{
			this.values = values;
		}

		public CollectionEnumerator<IValue> i()
		{
			return this.values.i();
		}
	}
}
