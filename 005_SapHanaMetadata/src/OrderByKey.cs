using System;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// The ORDER BY key of a row in a window: the values of the ordering expressions, compared one
	/// by one in ascending order. Yk(true) compares the values only; with Yk(false) keys of equal
	/// values keep the order they were made in, so an ordered map holds one entry per row.
	/// </summary>
	internal class OrderByKey : ScalarValue
	{
		private static long made;
		private readonly long sequence = Interlocked.Increment(ref made);
		private readonly IValue[] values;
		private bool valuesOnly;

		public OrderByKey(params IValue[] values) : base(values)
		{
			this.values = values;
		}

		public void Yk(bool valuesOnly)
		{
			this.valuesOnly = valuesOnly;
		}

		public int d(OrderByKey other, IExecutionContext context)
		{
			int count = Math.Min(this.values.Length, other.values.Length);
			for (int i = 0; i < count; i++)
			{
				int result = this.values[i].CompareValue(other.values[i], context);
				if (result != 0)
				{
					return result;
				}
			}
			if (this.values.Length != other.values.Length)
			{
				return this.values.Length.CompareTo(other.values.Length);
			}
			return this.valuesOnly ? 0 : this.sequence.CompareTo(other.sequence);
		}

		public override int CompareValue(IValue other, IExecutionContext context)
		{
			return other is OrderByKey ? this.d((OrderByKey)other, context) : base.CompareValue(other, context);
		}
	}
}
