using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes "a RIGHT JOIN b ON c" as "b LEFT JOIN a ON c" where the FROM clause is just these two
	/// tables, in every query of the statement.
	/// </summary>
	internal sealed class RightJoinRewriter : NormalizerChainLink
	{
		public RightJoinRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			if (!(statement is SqlSelectStatement))
			{
				return;
			}
			statement.Accept(new TableReferenceVisitor(this, this.Errors, metadata));
			SqlTable left = statement.GetTable();
			SqlJoin join = left == null ? null : left.GetJoin();
			if (join == null || join.GetJoinType() != JoinType.RIGHT || join.GetTable().HasJoin())
			{
				return;
			}
			SqlTable leftAlone = new SqlTable.Builder(left).SetJoin(null).Build();
			SqlJoin swapped = new SqlJoin(JoinType.LEFT, leftAlone, join.GetCondition(), join.IsEach(), join.HasOuter());
			statement.SetTable(new SqlTable.Builder(join.GetTable()).SetJoin(swapped).Build());
		}
	}
}
