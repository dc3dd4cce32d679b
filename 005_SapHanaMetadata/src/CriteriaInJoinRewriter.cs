using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Where all joins are INNER (or CROSS) joins, moves the AND-ed WHERE conditions that name only
	/// the columns of one joined table into that join's ON condition, which filters the table before
	/// it is joined and gives the same rows.
	/// </summary>
	internal sealed class CriteriaInJoinRewriter : NormalizerChainLink
	{
		public CriteriaInJoinRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select == null || select.GetTable() == null || select.GetCriteria() == null || !select.GetTable().HasJoin())
			{
				return;
			}
			SqlTable head = select.GetTable();
			for (SqlJoin j = head.GetJoin(); j != null; j = j.GetTable().GetJoin())
			{
				if (j.GetJoinType() != JoinType.INNER && j.GetJoinType() != JoinType.CROSS)
				{
					return;
				}
			}
			List<SqlExpression> where = ConditionRewriter.Split(select.GetCriteria(), SqlLogicalOperator.And);
			int count = where.Count;
			for (SqlJoin join = head.GetJoin(); join != null; join = join.GetTable().GetJoin())
			{
				SqlTable table = join.GetTable();
				List<SqlExpression> moved = where.FindAll(c => c is SqlCriteria && OnlyOf(c, table));
				if (moved.Count == 0)
				{
					continue;
				}
				where.RemoveAll(moved.Contains);
				if (join.GetCondition() != null)
				{
					moved.Insert(0, join.GetCondition());
				}
				head = ConditionRewriter.J(head, join, new SqlJoin(JoinType.INNER, table, ConditionRewriter.Combine(moved, SqlLogicalOperator.And), join.IsEach(), join.HasOuter()));
			}
			if (where.Count != count)
			{
				select.SetTable(head);
				select.SetCriteria(ConditionRewriter.Combine(where, SqlLogicalOperator.And));
			}
		}

		private static bool OnlyOf(SqlExpression condition, SqlTable table)
		{
			List<SqlGeneralColumn> columns = ConditionRewriter.ColumnsOf(condition);
			return columns.Count > 0 && columns.TrueForAll(c => ConditionRewriter.RefersTo(c, table));
		}
	}
}
