using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Removes the parentheses of a join group that leads the FROM clause and has no alias:
	/// "(a JOIN b ON x) JOIN c ON y" becomes "a JOIN b ON x JOIN c ON y", which joins the same way
	/// since joins are read from the left.
	/// </summary>
	internal sealed class NestedJoinRewriter : NormalizerChainLink
	{
		public NestedJoinRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			SqlTable head = statement.GetTable();
			bool changed = false;
			while (head != null && head.IsNestedJoinTable() && !head.HasAlias())
			{
				SqlTable inner = head.GetNestedJoin();
				head = head.GetJoin() == null ? inner : ConditionRewriter.AppendJoin(inner, head.GetJoin());
				changed = true;
			}
			if (changed)
			{
				statement.SetTable(head);
			}
		}
	}
}
