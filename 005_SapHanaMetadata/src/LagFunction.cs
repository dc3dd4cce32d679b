using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The value of the previous row in the window's order (LastValueAccumulator): null for the
	/// first row of a partition. ORDER BY is required.
	/// </summary>
	internal class LagFunction : WindowFunction
	{
		public LagFunction(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override void Initialize(string function, IExpression param_info0, IExpression param_info1, IExpression param_info2)
		{
			if (param_info2 == null)
				RequireOrderBy(function);
		}

		/// <summary>Puts a LastValueAccumulator in the row's slot the first time, so the state lasts between rows.</summary>
		public override ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
		{
			ArgumentNode state = base.GetArgument(tuple, index, useDefaults);
			if (state is LastValueAccumulator)
				return state;
			state = new LastValueAccumulator();
			if (tuple.Count > index)
			{
				tuple.RemoveAt(index);
				tuple.Insert(index, state);
			}
			return state;
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			LastValueAccumulator state = (LastValueAccumulator)argument;
			if (flag)
				state.Reset();
			if (state.GetCounter() > 0)
				state.AddValue(state.GetValue().GetValue());
			state.SetValue(current);
			state.Increment();
			return state;
		}
	}
}
