using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The average of the argument's non-null values: the state keeps their sum and counts them, and
	/// the result is the sum divided by the count (decimal for decimal input, double otherwise).
	/// </summary>
	internal class AverageAggregator : WindowFunction
	{
		public AverageAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.AddValue(argument.IsNull() ? current.GetValue() : ValueBase.Add(argument, current, this.GetContext()).GetValue());
			argument.Increment();
			return argument;
		}

		public override IValue ResolveValue(ArgumentNode argument)
		{
			return ValueBase.Divide(argument, argument.GetCounter());
		}

		public override int GetDataType()
		{
			return base.GetDataType() == 7 ? 7 : 8;
		}
	}
}
