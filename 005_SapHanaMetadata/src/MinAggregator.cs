/*
 * Keeps a running minimum per window: Evaluate holds the smallest value seen so far in the
 * argument node and returns that node.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The smallest of the argument's non-null values.</summary>
	internal class MinAggregator : WindowFunction
	{
		public MinAggregator(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			// A set flag clears the held value, so the minimum restarts from the current row.
			if (flag)
				argument.Reset();
			if (argument.IsNull() || current.CompareValue(argument, this.GetContext()) < 0)
				argument.AddValue(current.GetValue());
			return argument;
		}
	}
}
