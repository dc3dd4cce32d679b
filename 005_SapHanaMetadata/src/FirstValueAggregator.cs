using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The first non-null value of the argument in the rows' order.</summary>
	internal class FirstValueAggregator : WindowFunction
	{
		public FirstValueAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			if (argument.GetCounter() == 0)
				argument.AddValue(current.GetValue());
			argument.Increment();
			return argument;
		}
	}
}
