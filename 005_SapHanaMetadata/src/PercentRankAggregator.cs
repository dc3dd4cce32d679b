using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The relative rank of a row, (rank - 1) / (rows - 1), from 0 to 1 (AverageAccumulator); rows
	/// of equal order share it. ORDER BY is required.
	/// </summary>
	internal class PercentRankAggregator : WindowFunction
	{
		public PercentRankAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override void Initialize(string function, IExpression param_info0, IExpression param_info1, IExpression param_info2)
		{
			if (param_info2 == null)
				RequireOrderBy(function);
		}

		/// <summary>Puts a AverageAccumulator in the row's slot the first time, so the state lasts between rows.</summary>
		public override ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
		{
			ArgumentNode state = base.GetArgument(tuple, index, useDefaults);
			if (state is AverageAccumulator)
				return state;
			state = new AverageAccumulator(0d);
			if (tuple.Count > index)
			{
				tuple.RemoveAt(index);
				tuple.Insert(index, state);
			}
			return state;
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			((AverageAccumulator)argument).Accumulate(count, flag, position != 0);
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
