using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The rank of a row in the window's order: rows of equal order share a rank; the next rank
	/// skips the shared rows, or, dense, follows on by one. ORDER BY is required.
	/// </summary>
	internal class RankAggregator : WindowFunction
	{
		private readonly bool dense;

		public RankAggregator(ColumnInfo info, IExecutionContext context, bool dense) : base(info, context)
		{
			this.dense = dense;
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
			if (position != 0)
				argument.AddValue(!this.dense ? argument.GetCounter() : argument.IsNull() ? 1L : (long)argument.GetValue() + 1L);
			return argument;
		}

		public override bool IsOrderSensitive()
		{
			return true;
		}

		public override int GetDataType()
		{
			return 12;
		}
	}
}
