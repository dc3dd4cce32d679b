using System;
using System.Collections.Generic;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Combines AND-ed bounds on one column in the WHERE: of "a &gt; 1 AND a &gt;= 3" only the
	/// tighter "a &gt;= 3" stays, likewise for upper bounds. Bounds are column-op-number comparisons.
	/// </summary>
	internal sealed class CombineCriteriaRewriter : NormalizerChainLink
	{
		private readonly SqlStatement statement;

		public CombineCriteriaRewriter(NormalizerChainLink successor, IList<Exception> errors, SqlStatement statement) : base(successor, errors)
		{
			this.statement = statement;
		}

		/// <summary>Works on the given statement, or on the one the rewriter was made for when none is given.</summary>
		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlStatement target = statement ?? this.statement;
			if (target == null || target.GetCriteria() == null)
			{
				return;
			}
			List<SqlExpression> parts = ConditionRewriter.Split(target.GetCriteria(), SqlLogicalOperator.And);
			List<SqlExpression> kept = new List<SqlExpression>();
			foreach (SqlExpression part in parts)
			{
				int index = kept.FindIndex(k => SameBound(k, part));
				if (index < 0)
				{
					kept.Add(part);
				}
				else if (Tighter((SqlCriteria)part, (SqlCriteria)kept[index]))
				{
					kept[index] = part;
				}
			}
			if (kept.Count != parts.Count)
			{
				target.SetCriteria(ConditionRewriter.Combine(kept, SqlLogicalOperator.And));
			}
		}

		/// <summary>Both are bounds of the same direction on the same column.</summary>
		private static bool SameBound(SqlExpression a, SqlExpression b)
		{
			int da = Direction(a);
			return da != 0 && da == Direction(b) && ConditionRewriter.Same(((SqlCriteria)a).GetLeft(), ((SqlCriteria)b).GetLeft());
		}

		/// <summary>1 for a lower bound, -1 for an upper bound, 0 for anything else.</summary>
		private static int Direction(SqlExpression e)
		{
			SqlCriteria c = e as SqlCriteria;
			decimal value;
			if (c == null || c.GetType() != typeof(SqlCriteria) || !(c.GetLeft() is SqlGeneralColumn) || !TryNumber(c.GetRight(), out value))
			{
				return 0;
			}
			switch (c.GetOperator())
			{
				case ComparisonType.BIGGER:
				case ComparisonType.BIGGER_EQUAL:
					return 1;
				case ComparisonType.SMALLER:
				case ComparisonType.SMALLER_EQUAL:
					return -1;
				default:
					return 0;
			}
		}

		private static bool Tighter(SqlCriteria p, SqlCriteria q)
		{
			decimal vp, vq;
			TryNumber(p.GetRight(), out vp);
			TryNumber(q.GetRight(), out vq);
			bool strictP = p.GetOperator() == ComparisonType.BIGGER || p.GetOperator() == ComparisonType.SMALLER;
			bool strictQ = q.GetOperator() == ComparisonType.BIGGER || q.GetOperator() == ComparisonType.SMALLER;
			int cmp = vp.CompareTo(vq) * Direction(p);
			return cmp > 0 || (cmp == 0 && strictP && !strictQ);
		}

		private static bool TryNumber(SqlExpression e, out decimal value)
		{
			value = 0;
			return e is SqlValueExpression && e.Evaluate().GetValueType() == SqlValueType.NUMBER
				&& decimal.TryParse(e.Evaluate().GetValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
