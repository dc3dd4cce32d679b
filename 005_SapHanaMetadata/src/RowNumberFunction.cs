/*
 * Numbers rows by keeping a counter on the argument node, which Evaluate moves forward once per
 * call and then returns.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The number of a row in its partition, from 1.</summary>
	internal class RowNumberFunction : WindowFunction
	{
		public RowNumberFunction(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			// A set flag restarts the count before this row is numbered.
			if (flag)
				argument.Reset();
			argument.Increment();
			argument.AddValue(argument.GetCounter());
			return argument;
		}

		public override int GetDataType()
		{
			return 12;
		}
	}
}
