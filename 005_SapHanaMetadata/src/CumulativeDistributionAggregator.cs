using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The share of a partition's rows that come before a row or with it in the window's order,
	/// from above 0 to 1; rows of equal order share it. ORDER BY is required.
	/// </summary>
	internal class CumulativeDistributionAggregator : WindowFunction
	{
		public CumulativeDistributionAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override void Initialize(string function, IExpression param_info0, IExpression param_info1, IExpression param_info2)
		{
			if (param_info2 == null)
				RequireOrderBy(function);
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.Increment();
			argument.AddValue(count > 0 ? (double)argument.GetCounter() / count : 1d);
			return argument;
		}

		public override bool IsOrderSensitive()
		{
			return true;
		}

		public override int GetDataType()
		{
			return 8;
		}
	}
}
