namespace SapHana.Metadata
{
	/// <summary>The value of a list operand, as the right side of IN (a, b, c).</summary>
	internal class BO : ScalarValue
	{
		private readonly ItemList3<IValue> values;

		public BO(ItemList3<IValue> values) : base(values)
		{
			this.values = values;
		}

		public CollectionEnumerator<IValue> i()
		{
			return this.values.i();
		}
	}
}
