using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Gives the joins that have no ON condition (NATURAL joins aside) the WHERE conditions that
	/// link the joined table with the tables before it: those AND-ed comparisons whose columns all
	/// name these tables, at least one the joined table and one an earlier table. They move from
	/// the WHERE to the ON; a CROSS join that gets a condition becomes an INNER join.
	/// </summary>
	internal sealed class JoinOperand : NormalizerChainLink
	{
		public JoinOperand(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			if (statement is SqlSelectUnionStatement)
			{
				this.Apply(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				this.Apply(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select == null || select.GetTable() == null || select.GetCriteria() == null)
			{
				return;
			}
			List<SqlExpression> where = ConditionRewriter.Split(select.GetCriteria(), SqlLogicalOperator.And);
			int count = where.Count;
			SqlTable head = select.GetTable();
			List<SqlTable> before = new List<SqlTable> { head };
			for (SqlJoin join = head.GetJoin(); join != null; join = join.GetTable().GetJoin())
			{
				SqlTable table = join.GetTable();
				if (join.GetCondition() == null && join.GetJoinType() != JoinType.NATURAL)
				{
					List<SqlExpression> moved = where.FindAll(c => c is SqlCriteria && Links(c, table, before));
					if (moved.Count > 0)
					{
						where.RemoveAll(moved.Contains);
						JoinType type = join.GetJoinType() == JoinType.CROSS ? JoinType.INNER : join.GetJoinType();
						head = ConditionRewriter.J(head, join, new SqlJoin(type, table, ConditionRewriter.Combine(moved, SqlLogicalOperator.And), join.IsEach(), join.HasOuter()));
					}
				}
				before.Add(table);
			}
			if (where.Count != count)
			{
				select.SetTable(head);
				select.SetCriteria(ConditionRewriter.Combine(where, SqlLogicalOperator.And));
			}
		}

		private static bool Links(SqlExpression condition, SqlTable table, List<SqlTable> before)
		{
			bool joined = false;
			bool earlier = false;
			foreach (SqlGeneralColumn column in ConditionRewriter.ColumnsOf(condition))
			{
				bool isJoined = ConditionRewriter.RefersTo(column, table);
				bool isEarlier = before.Exists(t => ConditionRewriter.RefersTo(column, t));
				if (!isJoined && !isEarlier)
				{
					return false;
				}
				joined |= isJoined;
				earlier |= isEarlier && !isJoined;
			}
			return joined && earlier;
		}
	}
}
