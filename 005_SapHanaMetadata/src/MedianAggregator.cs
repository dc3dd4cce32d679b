using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The median of the argument's non-null values (ListAccumulator): values are collected and the
	/// median is taken when the result is read.
	/// </summary>
	internal class MedianAggregator : WindowFunction
	{
		public MedianAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		/// <summary>Puts a ListAccumulator in the row's slot the first time, so the state lasts between rows.</summary>
		public override ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
		{
			ArgumentNode state = base.GetArgument(tuple, index, useDefaults);
			if (state is ListAccumulator)
				return state;
			state = new ListAccumulator();
			if (tuple.Count > index)
			{
				tuple.RemoveAt(index);
				tuple.Insert(index, state);
			}
			return state;
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			if (flag)
				argument.Reset();
			argument.AddValue(current);
			return argument;
		}

		public override IValue ResolveValue(ArgumentNode argument)
		{
			if (!argument.IsEmpty())
				((ListAccumulator)argument).Evaluate(this.GetDataType(), this.GetContext());
			return argument;
		}
	}
}
