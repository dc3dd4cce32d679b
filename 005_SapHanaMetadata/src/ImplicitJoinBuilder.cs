using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns the comma list of a FROM clause (FROM a, b, c) into one join chain of the given kind
	/// (a JOIN b JOIN c, without ON conditions), in every query of the statement.
	/// </summary>
	internal sealed class ImplicitJoinBuilder : NormalizerChainLink
	{
		private readonly JoinType kind;

		public ImplicitJoinBuilder(NormalizerChainLink successor, IList<Exception> errors, JoinType kind) : base(successor, errors)
		{
			this.kind = kind;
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
			if (select == null)
			{
				return;
			}
			select.Accept(new TableReferenceVisitor(this, this.Errors, metadata));
			SqlCollection<SqlTable> tables = select.GetTables();
			if (tables == null || tables.Size() < 2)
			{
				return;
			}
			SqlTable head = tables.Get(0);
			for (int i = 1; i < tables.Size(); i++)
			{
				head = ConditionRewriter.AppendJoin(head, new SqlJoin(this.kind, tables.Get(i), null, false, false));
			}
			SqlCollection<SqlTable> joined = new SqlCollection<SqlTable>();
			joined.Add(head);
			select.SetTables(joined);
		}
	}
}
