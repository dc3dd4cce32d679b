namespace SapHana.Metadata
{
	/// <summary>
	/// Counts the rows that give a value; a '*' argument gives one for every row. The count is an
	/// int.
	/// </summary>
	internal class RowCountAggregator : WindowFunction
	{
		public RowCountAggregator(IExecutionContext context) : base(null, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.Increment();
			argument.AddValue((int)argument.GetCounter());
			return argument;
		}

		public override IValue ResolveValue(ArgumentNode argument)
		{
			return new ScalarValue((int)argument.GetCounter(), 11, false);
		}

		public override int GetDataType()
		{
			return 11;
		}
	}
}
