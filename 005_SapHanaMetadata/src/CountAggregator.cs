using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The count aggregator (AggregateColumn.UsesCountAggregator): counts the non-null values of its
	/// argument, as an int whatever the argument's type.
	/// </summary>
	internal class CountAggregator : WindowFunction
	{
		public CountAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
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
