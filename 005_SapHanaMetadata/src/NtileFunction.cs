using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Deals the rows of a partition into the number of buckets its argument gives and returns each
	/// row's bucket, from 1 (SequenceAccumulator). ORDER BY is required.
	/// </summary>
	internal class NtileFunction : WindowFunction
	{
		public NtileFunction(ColumnInfo info, IExecutionContext context) : base(info, context)
		{
		}

		public override void Initialize(string function, IExpression param_info0, IExpression param_info1, IExpression param_info2)
		{
			if (param_info2 == null)
				RequireOrderBy(function);
		}

		/// <summary>Puts a SequenceAccumulator in the row's slot the first time, so the state lasts between rows.</summary>
		public override ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
		{
			ArgumentNode state = base.GetArgument(tuple, index, useDefaults);
			if (state is SequenceAccumulator)
				return state;
			state = new SequenceAccumulator(1L);
			if (tuple.Count > index)
			{
				tuple.RemoveAt(index);
				tuple.Insert(index, state);
			}
			return state;
		}

		public override IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count)
		{
			long buckets = Convert.ToInt64(current.GetValue(), CultureInfo.InvariantCulture);
			((SequenceAccumulator)argument).AddSample(buckets, count, flag);
			return argument;
		}

		public override int GetDataType()
		{
			return 12;
		}
	}
}
