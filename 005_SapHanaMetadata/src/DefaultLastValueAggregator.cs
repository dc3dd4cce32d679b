using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The aggregator of a function name no other one takes: it keeps the last non-null value of
	/// its argument.
	/// </summary>
	internal class DefaultLastValueAggregator : WindowFunction
	{
		public DefaultLastValueAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.AddValue(current.GetValue());
			return argument;
		}
	}
}
