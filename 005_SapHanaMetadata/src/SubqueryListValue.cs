namespace SapHana.Metadata
{
	/// <summary>
	/// The value of a subquery operand, as the right side of IN (SELECT ...): the subquery's values,
	/// with the execution context they are compared under.
	/// </summary>
	internal class SubqueryListValue : InListValue
	{
		private readonly IExecutionContext context;

		public SubqueryListValue(ItemList3<IValue> values, IExecutionContext context) : base(values)
		{
			this.context = context;
		}

		public bool cw(IValue value)
		{
			using (CollectionEnumerator<IValue> enumerator = this.i())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.CompareValue(value, this.context) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
