using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Wraps a select-list item that is a bare subquery (held as an operation column without an
	/// alias) in a subquery column, the node a scalar subquery in a select list is rendered and
	/// evaluated from; in every query.
	/// </summary>
	sealed class WrapSubExpressionStep : NormalizationStepBase
	{
		public WrapSubExpressionStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.WrapSubExpr, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlCollection<SqlColumn> columns = s.GetColumns();
					for (int i = 0; columns != null && i < columns.Size(); i++)
					{
						SqlOperationColumn column = columns.Get(i) as SqlOperationColumn;
						if (column != null && !column.HasAlias() && column.GetExpr() is SqlSubQueryExpression)
						{
							columns.Set(i, new SqlSubQueryColumn((SqlSubQueryExpression)column.GetExpr()));
						}
					}
				});
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}
	}
}
