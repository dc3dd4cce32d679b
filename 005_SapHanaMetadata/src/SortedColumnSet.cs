/*
 * Sorted map from column operand to column operand, ordered by Sw() and then by the alias of Sp()
 * through StringHelper.L.
 */
using System.Collections.Generic;
namespace SapHana.Metadata
{
	internal class SortedColumnSet : SortedMap<ConditionOperand, ConditionOperand>
	{
		public sealed class ColumnComparer : IComparer<ConditionOperand>
		{
			public int Compare(ConditionOperand left, ConditionOperand right)
			{
				// A literal on either side compares as -1, so a literal never compares equal to
				// any key.
				if (((IExpression)left).IsLiteral() || ((IExpression)right).IsLiteral())
				{
					return -1;
				}
				int result = StringHelper.L(left.Sw(), right.Sw());
				if (result != 0)
				{
					return result;
				}
				return StringHelper.L(left.Sp().GetAlias(), right.Sp().GetAlias());
			}
		}
		private static SortedColumnSet.ColumnComparer Comparer = new SortedColumnSet.ColumnComparer();
		public SortedColumnSet() : base(SortedColumnSet.Comparer)
		{
		}
	}
}
