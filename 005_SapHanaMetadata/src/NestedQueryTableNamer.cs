using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Gives each subquery table of the FROM clause that has an alias but no name its alias as
	/// name, so the table can be referred to like a named table; in every query of the statement.
	/// </summary>
	internal sealed class NestedQueryTableNamer : NormalizerChainLink
	{
		public NestedQueryTableNamer(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			if (select == null || select.GetTables() == null)
			{
				return;
			}
			select.Accept(new TableReferenceVisitor(this, this.Errors, metadata));
			SqlCollection<SqlTable> tables = select.GetTables();
			for (int i = 0; i < tables.Size(); i++)
			{
				SqlTable head = tables.Get(i);
				foreach (SqlTable table in ConditionRewriter.ChainTables(tables.Get(i)))
				{
					if (table.IsNestedQueryTable() && table.GetName() == null && table.HasAlias())
					{
						SqlTable named = SqlTable.CreateBuilder(null, null, table.GetAlias()).SetAlias(table.GetAlias()).SetJoin(table.GetJoin())
							.SetQuery(table.GetQuery()).Build();
						head = ReferenceEquals(table, tables.Get(i)) ? named : Replace(head, table, named);
					}
				}
				if (!ReferenceEquals(head, tables.Get(i)))
				{
					tables.Set(i, head);
				}
			}
		}

		private static SqlTable Replace(SqlTable head, SqlTable table, SqlTable named)
		{
			for (SqlTable t = head; t.GetJoin() != null; t = t.GetJoin().GetTable())
			{
				if (ReferenceEquals(t.GetJoin().GetTable(), table))
				{
					return ConditionRewriter.J(head, t.GetJoin(), ConditionRewriter.WithTable(t.GetJoin(), named));
				}
			}
			return head;
		}
	}
}
