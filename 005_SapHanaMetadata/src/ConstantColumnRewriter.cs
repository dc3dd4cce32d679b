using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns select-list items that are just a literal value (and have no alias to keep) into
	/// constant columns, which are evaluated without reading any table.
	/// </summary>
	internal sealed class ConstantColumnRewriter : NormalizerChainLink
	{
		public ConstantColumnRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			if (!(statement is SqlSelectStatement) || columns == null)
			{
				return;
			}
			for (int i = 0; i < columns.Size(); i++)
			{
				SqlOperationColumn column = columns.Get(i) as SqlOperationColumn;
				if (column != null && !column.HasAlias() && column.GetExpr() is SqlValueExpression
					&& column.GetExpr().Evaluate().GetValueType() != SqlValueType.PARAMETER)
				{
					columns.Set(i, new SqlConstantColumn((SqlValueExpression)column.GetExpr()));
				}
			}
		}
	}
}
