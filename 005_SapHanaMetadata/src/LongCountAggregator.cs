namespace SapHana.Metadata
{
	/// <summary>
	/// Counts the rows that give a value, as MT does, with the count as a long.
	/// </summary>
	internal class LongCountAggregator : WindowFunction
	{
		public LongCountAggregator(IExecutionContext context) : base(null, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.Increment();
			argument.AddValue(argument.GetCounter());
			return argument;
		}

		public override IValue ResolveValue(ArgumentNode argument)
		{
			return new ScalarValue(argument.GetCounter(), 12, false);
		}

		public override int GetDataType()
		{
			return 12;
		}
	}
}
