using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Joins the argument's values into one string (ConcatAccumulator), separated by the second
	/// argument, or "," without one.
	/// </summary>
	internal class StringConcatAggregator : WindowFunction
	{
		public StringConcatAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		/// <summary>Puts a ConcatAccumulator in the row's slot the first time, so the state lasts between rows.</summary>
		public override ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
		{
			ArgumentNode state = base.GetArgument(tuple, index, useDefaults);
			if (state is ConcatAccumulator)
				return state;
			state = new ConcatAccumulator();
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
			((ConcatAccumulator)argument).Append(current, values, this.GetContext());
			return argument;
		}

		public override int GetDataType()
		{
			return 16;
		}
	}
}
