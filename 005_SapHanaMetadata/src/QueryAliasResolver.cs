using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Points the column references that name a FROM table by its alias (t.col with FROM T t) at
	/// that table itself, in the select list, WHERE, HAVING, GROUP BY, ORDER BY and ON conditions of
	/// every query of the statement, so later steps see the real table of each column.
	/// </summary>
	internal sealed class QueryAliasResolver : NormalizerChainLink
	{
		public QueryAliasResolver(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			List<SqlTable> tables = new List<SqlTable>();
			foreach (SqlTable head in select.GetTables())
			{
				tables.AddRange(ConditionRewriter.ChainTables(head));
			}
			SqlTable[] array = tables.ToArray();
			KeepAlias resolver = new KeepAlias(new AliasTableResolver(array, array));
			ConditionRewriter.RewriteStatement(select, resolver);
			SqlCollection<SqlTable> heads = select.GetTables();
			for (int i = 0; i < heads.Size(); i++)
			{
				SqlTable head = heads.Get(i);
				for (SqlJoin join = head.GetJoin(); join != null; join = join.GetTable().GetJoin())
				{
					SqlExpression condition = ConditionRewriter.K(join.GetCondition(), null, resolver);
					if (!ReferenceEquals(condition, join.GetCondition()))
					{
						head = ConditionRewriter.J(head, join, new SqlJoin(join.GetJoinType(), join.GetTable(), ConditionRewriter.AsCondition(condition), join.IsEach(), join.HasOuter()));
					}
				}
				heads.Set(i, head);
			}
		}

		/// <summary>AliasTableResolver's remapping, keeping the alias a select-list column was given.</summary>
		private sealed class KeepAlias : ExpressionRewriter
		{
			private readonly AliasTableResolver resolver;

			public KeepAlias(AliasTableResolver resolver)
			{
				this.resolver = resolver;
			}

			public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
			{
				return this.resolver.MatchesSourceTable(expression, parent);
			}

			public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
			{
				SqlExpression remapped = this.resolver.RemapColumn(expression, parent);
				SqlColumn column = expression as SqlColumn;
				SqlGeneralColumn general = remapped as SqlGeneralColumn;
				if (column != null && column.HasAlias() && general != null)
				{
					return new SqlGeneralColumn(general.GetTable(), general.GetColumnName(), column.GetAlias(), general.GetValueExpr());
				}
				return remapped;
			}
		}
	}
}
