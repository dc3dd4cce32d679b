using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The running sum of the argument's non-null values, of the argument's type.</summary>
	internal class SumAggregator : WindowFunction
	{
		public SumAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.AddValue(argument.IsNull() ? current.GetValue() : ValueBase.Add(argument, current, this.GetContext()).GetValue());
			return argument;
		}
	}
}
