using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces, in GROUP BY or ORDER BY (as the option says), an unqualified name that is the alias
	/// of a computed select-list item by that item's expression: "SELECT a + b AS s ... GROUP BY s"
	/// groups by a + b; in every query.
	/// </summary>
	sealed class ReplaceAliasInClauseStep : NormalizationStepBase
	{
		public ReplaceAliasInClauseStep(IDataMetadata metadata, IList<Exception> errors, NormalizationOptions option) : base(option, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlQueryStatement query = s as SqlQueryStatement;
					if (query == null || query.GetColumns() == null)
					{
						return;
					}
					bool groupBy = this.f == NormalizationOptions.ReplaceAliasInGroupBy;
					SqlCollection<SqlExpression> clause = groupBy ? query.GetGroupBy() : query.GetOrderBy();
					for (int i = 0; clause != null && i < clause.Size(); i++)
					{
						SqlColumn item = FindAliased(query.GetColumns(), clause.Get(i), query.GetColumns().Count);
						if (item != null)
						{
							clause.Set(i, Unaliased(item));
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

		/// <summary>Among the first count items, the computed one whose alias the reference names; or null.</summary>
		internal static SqlColumn FindAliased(SqlCollection<SqlColumn> columns, SqlExpression reference, int count)
		{
			SqlGeneralColumn name = reference as SqlGeneralColumn;
			if (name == null || name is SqlWildcardColumn || name.GetTable() != null)
			{
				return null;
			}
			for (int i = 0; i < count; i++)
			{
				SqlColumn c = columns.Get(i);
				if ((c is SqlFormulaColumn || c is SqlOperationColumn) && c.HasAlias() && StringUtil.SD(c.GetAlias(), name.GetColumnName()))
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>The expression a select-list item computes, without its alias.</summary>
		internal static SqlExpression Unaliased(SqlColumn column)
		{
			if (column is SqlFormulaColumn)
			{
				SqlFormulaColumn f = (SqlFormulaColumn)column;
				return new SqlFormulaColumn(f.GetColumnName(), null, f.GetParameters(), false, f.GetOverClause());
			}
			if (column is SqlOperationColumn)
			{
				return ((SqlOperationColumn)column).GetExpr();
			}
			if (column is SqlGeneralColumn && !(column is SqlWildcardColumn))
			{
				return new SqlGeneralColumn(column.GetTable(), column.GetColumnName());
			}
			return column;
		}
	}
}
