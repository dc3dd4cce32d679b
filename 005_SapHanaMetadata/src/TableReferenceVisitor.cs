using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Hands the statements nested in a statement (subquery tables, subquery expressions, EXISTS)
	/// to a normalizer link, so the link reaches every level. A nested statement is handed on once
	/// and not walked further here: the link's own Apply walks deeper. An error of the link is
	/// added to the error list and the walk goes on.
	/// </summary>
	internal class TableReferenceVisitor : SqlModifier
	{
		private readonly NormalizerChainLink link;
		private readonly IList<Exception> errors;
		private readonly IDataMetadata metadata;

		public TableReferenceVisitor(NormalizerChainLink link, IList<Exception> errors, IDataMetadata metadata)
		{
			this.link = link;
			this.errors = errors;
			this.metadata = metadata;
		}

		protected override SqlTable Visit(SqlTable table)
		{
			if (table != null && table.IsNestedQueryTable())
			{
				this.Hand(table.GetQuery());
				return table;
			}
			return base.Visit(table);
		}

		protected override SqlExpression Visit(SqlExpression expression)
		{
			if (expression is SqlSubQueryExpression)
			{
				this.Hand(((SqlSubQueryExpression)expression).GetQuery());
				return expression;
			}
			if (expression is SqlConditionExists)
			{
				this.Hand(((SqlConditionExists)expression).GetSubQuery());
				return expression;
			}
			return base.Visit(expression);
		}

		private void Hand(SqlStatement statement)
		{
			try
			{
				this.link.Apply(statement, this.metadata);
			}
			catch (Exception e)
			{
				if (this.errors == null)
				{
					throw;
				}
				this.errors.Add(e);
			}
		}
	}
}
